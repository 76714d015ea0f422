/*
 * The sign-in form over LoginViewModel: server address, name, e-mail and passwords, the three
 * modes, the provider buttons and the language choice. Everything is bound in the markup.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class LoginView : UserControl
{
    public LoginView() => InitializeComponent();
}
