/*
 * Code-behind with no logic of its own; the markup binds every control to the main window view
 * model.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

/// <summary>Settings page. A sidebar holds the profile, the about flyout, sign-out
/// and the section navigation; the chosen section shows beside it.</summary>
public partial class SettingsPageView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the paired markup and sets up its compiled bindings.
    /// </summary>
    public SettingsPageView() => InitializeComponent();
}
