/*
 * Drives a sign-in form with three modes that share one set of server, e-mail and password fields.
 * Submit first checks the fields for the current Mode. It then turns the address into a cached
 * ServerConnection, saving the address to settings on the way, and calls the session or signup
 * service that matches Mode. Provider sign-in goes either through a platform redirect handler or
 * through a browser flow the user can cancel. Which provider buttons apply is asked of the server
 * after a short pause whenever the address changes, and each new lookup cancels the one before it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using Raltalix.Localization;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public enum LoginMode { SignIn, Register, Forgot }

/// <summary>
/// Entrar ou criar conta. O endereço começa pela configuração da instalação, ou pelo último que foi
/// usado.
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    /// <summary>
    /// Enforced only in Register mode by Validate; sign-in only rejects an empty password.
    /// </summary>
    public const int MinPasswordLength = 8;

    /// <summary>
    /// May start as the connection passed in, is reused while the parsed address stays equal, and
    /// is replaced and disposed by ConnectionFor when it changes.
    /// </summary>
    private ServerConnection? _connection;
    /// <summary>
    /// Together with IsBusy this gates both commands through IsIdle, so neither can start while a
    /// provider flow is running.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIdle)), NotifyCanExecuteChangedFor(
        nameof(SubmitCommand), nameof(SignInWithProviderCommand))]
    private bool _isWaitingForProvider;
    /// <summary>
    /// Exists only while the browser flow runs, so CancelProvider does nothing at other times; the
    /// finally block disposes and clears it.
    /// </summary>
    private CancellationTokenSource? _waitingForProvider;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSignIn), nameof(IsRegister), nameof(IsForgot), nameof(Heading), nameof(Subheading), nameof(SubmitLabel))]
    private LoginMode _mode;

    [ObservableProperty] private string _serverUrl;
    [ObservableProperty] public partial string Name { get; set; } = string.Empty;

    [ObservableProperty] private string _email;
    [ObservableProperty] public partial string Password { get; set; } = string.Empty;
    [ObservableProperty] public partial string ConfirmPassword { get; set; } = string.Empty;
    [ObservableProperty] private string? _error;
    [ObservableProperty] public partial string? Info { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIdle)), NotifyCanExecuteChangedFor(nameof(SubmitCommand))]
    private bool _isBusy;

    public IReadOnlyList<LanguageChoice> Languages { get; } = AppLanguage.Choices;

    public LoginViewModel(string serverUrl, string? message, ServerConnection? connection)
    {
        // A fixed installation address wins over the one passed in; with neither, the field starts
        // empty and Validate asks for it.
        _serverUrl = AppPlatform.FixedServerUrl ?? serverUrl ?? string.Empty;
        _email = ClientSettings.Load().LastEmail ?? string.Empty;
        _error = message;
        _connection = connection;
        // Starts the first provider lookup without waiting for it to finish.
        LoadProvidersAsync();
    }

    // Entrar com um provedor precisa saber se ele está configurado naquela instalação. O cliente
    // pergunta ao servidor ao abrir a tela e de novo sempre que o endereço muda.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProviders))] public partial bool HasGoogle { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProviders))] public partial bool HasMicrosoft { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProviders))] public partial bool HasApple { get; set; }

    public bool HasProviders => HasGoogle || HasMicrosoft || HasApple;

    private CancellationTokenSource? _providersLookup;

    /// <summary>
    /// Every edit of the address restarts the lookup; the delay in LoadProvidersAsync absorbs
    /// bursts of typing.
    /// </summary>
    partial void OnServerUrlChanged(string value) => LoadProvidersAsync();

    private async Task LoadProvidersAsync()
    {
        // Cancelling the previous source ends its pending delay or makes its late result be
        // ignored, so only the newest address sets the flags; three keystrokes within 500 ms leave
        // only the third lookup running.
        _providersLookup?.Cancel();
        var lookup = _providersLookup = new CancellationTokenSource();
        try
        {
            await Task.Delay(500, lookup.Token);
            // An address that does not parse hides every provider button instead of asking a
            // server.
            if (ClientSettings.ParseServerUrl(ServerUrl) is null)
            {
                HasGoogle = HasMicrosoft = HasApple = false;
                return;
            }

            var providers = await ConnectionFor(ClientSettings.ParseServerUrl(ServerUrl)!).Signup.GetProvidersAsync();
            // The request is not given the token, so an answer that arrives after a newer lookup
            // started is dropped here.
            if (lookup.IsCancellationRequested) return;
            HasGoogle = providers.Contains("google");
            HasMicrosoft = providers.Contains("microsoft");
            HasApple = providers.Contains("apple");
        }
        catch (Exception ex) when (ex is OperationCanceledException || ErrorReporter.IsUserFacing(ex))
        {
            // A cancelled lookup leaves the flags to the newer one; any other expected failure
            // hides the providers.
            if (!lookup.IsCancellationRequested) HasGoogle = HasMicrosoft = HasApple = false;
        }
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task SignInWithProviderAsync(string provider)
    {
        Error = null;
        Info = null;
        // Connect already sets Error for an invalid address, so there is nothing more to report
        // here.
        if (Connect() is not { } connection) return;
        var platform = AppPlatform.RedirectProviderSignIn;
        // With a platform redirect handler, sign-in finishes outside this class: the method
        // returns right after the handler and does not raise SignedIn.
        if (platform is not null)
        {
            IsWaitingForProvider = true;
            try { await platform(connection, provider); }
            finally { IsWaitingForProvider = false; }
            return;
        }

        IsWaitingForProvider = true;
        _waitingForProvider = new CancellationTokenSource();
        try
        {
            // Waits until the browser flow ends or CancelProvider cancels the token, which lands
            // in the OperationCanceledException branch.
            await connection.Session.SignInWithProviderAsync(provider, AppPlatform.CreateLoginBrowser(), _waitingForProvider.Token);
            SignedIn?.Invoke(this, connection);
        }
        catch (OperationCanceledException)
        {
            // A pessoa cancelou a espera; nenhuma falha a registrar.
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            ErrorLog.Write("Falha ao abrir o navegador", ex);
            Error = L.T("Não foi possível abrir o navegador do sistema.");
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
        finally
        {
            IsWaitingForProvider = false;
            _waitingForProvider.Dispose();
            _waitingForProvider = null;
        }
    }

    [RelayCommand] private void CancelProvider() => _waitingForProvider?.Cancel();

    /// <summary>
    /// Quando a instalação fixa o servidor, o endereço não é pedido.
    /// </summary>
    public bool AsksServer => AppPlatform.FixedServerUrl is null;

    public ServerConnection? Connection => _connection;

    public LanguageChoice SelectedLanguage
    {
        get => AppLanguage.Selected;
        // The change goes through AppLanguage with a callback that raises the notification, so the
        // bound selector refreshes once the choice is applied.
        set => AppLanguage.Choose(value, () => OnPropertyChanged(nameof(SelectedLanguage)));
    }

    public bool IsSignIn => Mode == LoginMode.SignIn;
    public bool IsRegister => Mode == LoginMode.Register;
    public bool IsForgot => Mode == LoginMode.Forgot;
    public bool IsIdle => !IsBusy && !IsWaitingForProvider;
    public string Heading => Mode switch
    {
        LoginMode.Register => L.T("Criar conta"),
        LoginMode.Forgot => L.T("Esqueci a senha"),
        _ => L.T("Entrar"),
    };
    public string? Subheading => Mode switch
    {
        LoginMode.Register => L.T("Enviamos um link para confirmar o e-mail antes do primeiro acesso."),
        LoginMode.Forgot => L.T("Informe o e-mail da conta. Enviamos um link para escolher uma senha nova."),
        _ => null,
    };
    public string SubmitLabel => Mode switch
    {
        LoginMode.Register => L.T("Criar conta"),
        LoginMode.Forgot => L.T("Enviar link"),
        _ => L.T("Entrar"),
    };

    public event EventHandler<ServerConnection>? SignedIn;

    [RelayCommand] private void ShowSignIn() => Switch(LoginMode.SignIn);
    [RelayCommand] private void ShowRegister() => Switch(LoginMode.Register);
    [RelayCommand] private void ShowForgot() => Switch(LoginMode.Forgot);

    /// <summary>
    /// Both password fields are cleared on every mode change so a typed password never carries into
    /// another form; Name and Email are kept.
    /// </summary>
    private void Switch(LoginMode mode)
    {
        Mode = mode;
        Error = null;
        Info = null;
        Password = ConfirmPassword = string.Empty;
    }

    [RelayCommand(CanExecute = nameof(IsIdle))]
    private async Task SubmitAsync()
    {
        Error = null;
        Info = null;

        var problem = Validate();
        if (problem is not null)
        {
            Error = problem;
            return;
        }
        // Validation runs before Connect, so an empty address gets the "inform the address"
        // message rather than the invalid-address one, and settings are only saved for a form that
        // passed.
        if (Connect() is not { } connection) return;

        IsBusy = true;
        try
        {
            switch (Mode)
            {
                case LoginMode.SignIn:
                    await connection.Session.SignInAsync(Email, Password);
                    // The e-mail is saved only after the server accepted the credentials, and the
                    // password is cleared before SignedIn is raised.
                    Remember();
                    Password = string.Empty;
                    SignedIn?.Invoke(this, connection);
                    break;

                case LoginMode.Register:
                    await connection.Signup.RegisterAsync(Name, Email, Password);
                    // Any exception from the platform hook is swallowed, so a registration the
                    // server accepted still switches to sign-in and shows the confirmation.
                    try { AppPlatform.SignedUp?.Invoke(); } catch { }
                    Remember();
                    // Switch clears Info, so the message has to be set after it.
                    Switch(LoginMode.SignIn);
                    Info = L.T("Enviamos um link de confirmação para {0}. Se não chegar em alguns minutos, olhe a pasta de spam ou lixo eletrônico. Depois de confirmar, entre aqui.", Email.Trim());
                    break;

                case LoginMode.Forgot:
                    await connection.Signup.ForgotPasswordAsync(Email);
                    Switch(LoginMode.SignIn);
                    // The wording is the same whether or not the account exists.
                    Info = L.T("Se houver conta com esse e-mail, enviamos um link para escolher uma senha nova.");
                    break;
            }
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns the first problem in order: address, e-mail, then the fields of the mode; null means
    /// the form can be sent. Forgot needs only address and e-mail. Register with a 5-character
    /// password gets the length message even if the confirmation also differs.
    /// </summary>
    private string? Validate()
    {
        if (string.IsNullOrWhiteSpace(ServerUrl)) return L.T("Informe o endereço do servidor.");
        if (string.IsNullOrWhiteSpace(Email)) return L.T("Informe o e-mail.");

        return Mode switch
        {
            LoginMode.SignIn when Password.Length == 0 => L.T("Informe a senha."),
            LoginMode.Register when string.IsNullOrWhiteSpace(Name) => L.T("Informe seu nome."),
            LoginMode.Register when Password.Length < MinPasswordLength
                => L.T("A senha precisa de pelo menos {0} caracteres.", MinPasswordLength),
            LoginMode.Register when Password != ConfirmPassword => L.T("As senhas não conferem."),
            _ => null,
        };
    }

    private ServerConnection? Connect()
    {
        // ParseServerUrl decides validity, and its normalised AbsoluteUri is what gets saved for
        // the next launch.
        if (ClientSettings.ParseServerUrl(ServerUrl) is not { } server)
        {
            Error = "Endereço inválido. Use algo como https://raltalix.seudominio.example";
            return null;
        }

        var settings = ClientSettings.Load();
        settings.ServerUrl = server.AbsoluteUri;
        settings.Save();

        return ConnectionFor(server);
    }

    private ServerConnection ConnectionFor(Uri server)
    {
        // Uri's inequality operator compares values, so the same address typed again keeps the
        // existing connection; a different one disposes the old connection before creating the new
        // one.
        if (_connection?.Server != server)
        {
            _connection?.Dispose();
            _connection = ServerConnection.Create(server);
        }
        return _connection;
    }

    private void Remember()
    {
        // Só o último e-mail vai para o disco.
        var settings = ClientSettings.Load();
        // Saved trimmed, the same form shown in the registration message.
        settings.LastEmail = Email.Trim();
        settings.Save();
    }
}
