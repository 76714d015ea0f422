/*
 * Code-behind that only loads the company admin markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class CompanyAdminView : UserControl
{
    public CompanyAdminView() => InitializeComponent();
}
