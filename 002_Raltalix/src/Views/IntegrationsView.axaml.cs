/*
 * Code-behind that only loads the integrations sheet's markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class IntegrationsView : UserControl
{
    public IntegrationsView()
    {
        InitializeComponent();
    }
}
