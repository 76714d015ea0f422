/*
 * Code-behind that only loads the board picker markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class BoardPickerView : UserControl
{
    public BoardPickerView()
    {
        InitializeComponent();
    }
}
