/*
 * Code-behind that only loads the notifications markup; its bindings supply all behaviour.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class NotificationsView : UserControl
{
    public NotificationsView() => InitializeComponent();
}
