/*
 * Code-behind that only loads the new-board sheet's markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class NewBoardView : UserControl
{
    public NewBoardView()
    {
        InitializeComponent();
    }
}
