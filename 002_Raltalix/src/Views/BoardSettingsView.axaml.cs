/*
 * Code-behind that only loads the settings markup; all behavior comes from its bindings.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class BoardSettingsView : UserControl
{
    public BoardSettingsView()
    {
        InitializeComponent();
    }
}
