/*
 * Code-behind that only loads the XAML layout; all behaviour comes through bindings.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class BoardStructureEditor : UserControl
{
    public BoardStructureEditor()
    {
        // Builds the controls declared in markup, so it must run first.
        InitializeComponent();
    }
}
