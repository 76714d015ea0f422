/*
 * Code-behind that only loads the save-as-template sheet's markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class SaveTemplateView : UserControl
{
    public SaveTemplateView()
    {
        InitializeComponent();
    }
}
