/*
 * Exercises LoginViewModel against a StandIn server through register, sign-in, forgotten-password
 * and provider sign-in. A test fills the form, runs SubmitCommand or the provider command, then
 * reads Error, Info and the mode flags, the connection handed to SignedIn, and what ClientSettings
 * saved. Provider sign-in swaps AppPlatform.CreateLoginBrowser for a loopback browser wrapped
 * around FakeBrowser, which either fetches the authorize URL or ignores it. One test checks the
 * order in which incomplete forms are refused.
 */
using Raltalix.Client;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;

namespace Raltalix.Tests.App;

[Collection(nameof(AppTestPlatform))]
public class LoginTests
{
    public LoginTests() => AppTestPlatform.Reset();

    /// <summary>Plays the system browser: follows the authorize URL (and its redirect back) like a browser would, or does nothing.</summary>
    private sealed class FakeBrowser(bool follow) : SystemBrowser
    {
        /// <summary>
        /// One HttpClient is shared by every FakeBrowser, and it follows redirects by default, so
        /// the final hop back to the loopback listener is fetched too.
        /// </summary>
        private static readonly HttpClient Http = new();
        public override void Open(Uri url)
        {
            // The request isn't awaited, which lets Open return at once as a real browser launch
            // would; with follow false nothing is requested and the sign-in keeps waiting.
            if (follow) _ = Http.GetAsync(url);
        }
    }

    [Fact]
    public async Task Register_CreatesTheAccountAndTurnsToSignIn()
    {
        await using var server = StandIn.Start();
        var form = new LoginViewModel(server.Address.AbsoluteUri, null, null);
        form.ShowRegisterCommand.Execute(null);
        form.Name = "Ana";
        // The spaces are trimmed: the info text and the saved LastEmail both carry the bare
        // address.
        form.Email = " ana@example.com ";
        form.Password = form.ConfirmPassword = "segredo123";

        await form.SubmitCommand.ExecuteAsync(null);

        Assert.Null(form.Error);
        Assert.True(form.IsSignIn);
        Assert.Contains("ana@example.com", form.Info);
        Assert.Equal("ana@example.com", ClientSettings.Load().LastEmail);
        // The account just created can sign in on the form's connection with the same password.
        await form.Connection!.Session.SignInAsync("ana@example.com", "segredo123");
    }

    [Fact]
    public async Task SignIn_RaisesSignedInWithTheSignedInConnection()
    {
        await using var server = StandIn.Start();
        await AppTestPlatform.RegisterAsync(server);
        // The trailing slash is removed here, yet the saved ServerUrl checked below still has it,
        // so the address is normalized before saving.
        var form = new LoginViewModel(server.Address.AbsoluteUri.TrimEnd('/'), null, null) { Email = "ana@example.com", Password = "segredo123" };
        ServerConnection? signedIn = null;
        form.SignedIn += (_, connection) => signedIn = connection;

        await form.SubmitCommand.ExecuteAsync(null);

        Assert.Null(form.Error);
        Assert.Same(form.Connection, signedIn);
        Assert.True(signedIn!.Session.IsSignedIn);
        // The password field is emptied after a successful sign-in.
        Assert.Empty(form.Password);
        var settings = ClientSettings.Load();
        Assert.Equal(server.Address.AbsoluteUri, settings.ServerUrl);
        Assert.Equal("ana@example.com", settings.LastEmail);
    }

    [Fact]
    public async Task SignIn_WithAWrongPassword_ShowsTheServersMessage()
    {
        await using var server = StandIn.Start();
        await AppTestPlatform.RegisterAsync(server);
        var form = new LoginViewModel(server.Address.AbsoluteUri, null, null) { Email = "ana@example.com", Password = "errada123" };
        var signedIn = false;
        form.SignedIn += (_, _) => signedIn = true;

        await form.SubmitCommand.ExecuteAsync(null);

        Assert.Equal("E-mail ou senha incorretos.", form.Error);
        Assert.False(signedIn);
        // After a refused sign-in the form is idle again, so it can be resubmitted.
        Assert.True(form.IsIdle);
    }

    [Fact]
    public async Task Forgot_ShowsTheNoticeAndTurnsToSignIn()
    {
        await using var server = StandIn.Start();
        var form = new LoginViewModel(server.Address.AbsoluteUri, null, null);
        form.ShowForgotCommand.Execute(null);
        // An address without an account still gets the same neutral notice and no error.
        form.Email = "ninguem@example.com";

        await form.SubmitCommand.ExecuteAsync(null);

        Assert.Null(form.Error);
        Assert.True(form.IsSignIn);
        Assert.Equal("Se houver conta com esse e-mail, enviamos um link para escolher uma senha nova.", form.Info);
    }

    [Fact]
    public async Task Submit_RefusesAnIncompleteForm()
    {
        async Task<string?> Refusal(string server, LoginMode mode, Action<LoginViewModel> fill)
        {
            var form = new LoginViewModel(server, null, null);
            form.Mode = mode;
            fill(form);
            await form.SubmitCommand.ExecuteAsync(null);
            // A refused form never creates a connection.
            Assert.Null(form.Connection);
            return form.Error;
        }

        // The server address is checked first. The other cases use a well-formed address so the
        // refusal comes from the field left out: email, then password, then the scheme, and for
        // registration the name, the 8-character minimum and the matching confirmation.
        Assert.Equal("Informe o endereço do servidor.", await Refusal("", LoginMode.SignIn, f => { f.Email = "a@example.com"; f.Password = "x"; }));
        Assert.Equal("Informe o e-mail.", await Refusal("http://127.0.0.1:9/", LoginMode.SignIn, f => f.Password = "segredo123"));
        Assert.Equal("Informe a senha.", await Refusal("http://127.0.0.1:9/", LoginMode.SignIn, f => f.Email = "a@example.com"));
        Assert.StartsWith("Endereço inválido.", await Refusal("ftp://tasks.example", LoginMode.SignIn, f => { f.Email = "a@example.com"; f.Password = "x"; }));
        Assert.Equal("Informe seu nome.", await Refusal("http://127.0.0.1:9/", LoginMode.Register, f => { f.Email = "a@example.com"; f.Password = f.ConfirmPassword = "segredo123"; }));
        Assert.Equal("A senha precisa de pelo menos 8 caracteres.", await Refusal("http://127.0.0.1:9/", LoginMode.Register, f => { f.Name = "Ana"; f.Email = "a@example.com"; f.Password = f.ConfirmPassword = "curta"; }));
        Assert.Equal("As senhas não conferem.", await Refusal("http://127.0.0.1:9/", LoginMode.Register, f => { f.Name = "Ana"; f.Email = "a@example.com"; f.Password = "segredo123"; f.ConfirmPassword = "segredo124"; }));
    }

    [Fact]
    public async Task SignInWithProvider_FinishesThroughTheLoopbackBrowser()
    {
        await using var server = StandIn.Start();
        AppPlatform.CreateLoginBrowser = () => new LoopbackLoginBrowser(new FakeBrowser(follow: true));
        var form = new LoginViewModel(server.Address.AbsoluteUri, null, null);
        ServerConnection? signedIn = null;
        form.SignedIn += (_, connection) => signedIn = connection;

        // "google" is the provider name passed to the command.
        await form.SignInWithProviderCommand.ExecuteAsync("google");

        Assert.Null(form.Error);
        Assert.True(signedIn!.Session.IsSignedIn);
        Assert.False(form.IsWaitingForProvider);
    }

    [Fact]
    public async Task CancelProvider_StopsWaitingForTheBrowser()
    {
        await using var server = StandIn.Start();
        AppPlatform.CreateLoginBrowser = () => new LoopbackLoginBrowser(new FakeBrowser(follow: false));
        var form = new LoginViewModel(server.Address.AbsoluteUri, null, null);
        var signedIn = false;
        form.SignedIn += (_, _) => signedIn = true;

        // Deliberately not awaited: the command is still waiting on the browser when the test
        // cancels it.
        var waiting = form.SignInWithProviderCommand.ExecuteAsync("google");
        // The waiting flag is already set when ExecuteAsync returns, before any browser callback
        // arrives.
        Assert.True(form.IsWaitingForProvider);
        form.CancelProviderCommand.Execute(null);
        await waiting;

        // After cancelling, the flag drops and the form is idle with no error and no sign-in.
        Assert.False(form.IsWaitingForProvider);
        Assert.True(form.IsIdle);
        Assert.Null(form.Error);
        Assert.False(signedIn);
    }
}
