/*
 * Hosts the current page (the sign-in form, or the main screen once signed in) with the sheets and
 * dialogs shown over it. StartAsync picks the first page: the main screen when the session stored
 * for the saved server still renews, the sign-in form otherwise. Signing in hands the connection to
 * the main screen; signing out, the session's end and the deletion of the account dispose it and
 * bring the sign-in form back with their message. Dialogs are DialogViewModels that the window
 * draws itself (the ViewLocator refuses them), which is how the shell serves IDialogService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class ShellViewModel : ViewModelBase, IDialogService
{
    private ServerConnection? _connection;

    /// <summary>The sign-in form or the main screen; null while the start is still deciding.</summary>
    [ObservableProperty] private ViewModelBase? _currentPage;

    /// <summary>Open sheets, the last one on top.</summary>
    public ObservableCollection<SheetViewModel> Sheets { get; } = [];

    /// <summary>Open dialogs, the last one on top.</summary>
    public ObservableCollection<DialogViewModel> Dialogs { get; } = [];

    /// <summary>The signed-in connection; null while the sign-in form shows.</summary>
    public ServerConnection? Connection => _connection;

    /// <summary>
    /// Resumes the stored session of the saved (or pinned) server when it still renews; otherwise
    /// shows the sign-in form, with the reason when the server could not be asked.
    /// </summary>
    public async Task StartAsync()
    {
        var server = ClientSettings.ParseServerUrl(AppPlatform.FixedServerUrl ?? ClientSettings.Load().ServerUrl);
        if (server is null)
        {
            ShowLogin(null, null);
            return;
        }

        var connection = ServerConnection.Create(server);
        try
        {
            if (await connection.Session.TryResumeAsync())
            {
                OpenMain(connection);
                return;
            }
            ShowLogin(null, connection);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            ShowLogin(ex.Message, connection);
        }
    }

    private void ShowLogin(string? message, ServerConnection? connection)
    {
        var login = new LoginViewModel(ClientSettings.Load().ServerUrl ?? string.Empty, message, connection);
        login.SignedIn += (_, signedIn) => OpenMain(signedIn);
        CurrentPage = login;
    }

    private void OpenMain(ServerConnection connection)
    {
        _connection = connection;
        connection.Session.Ended += OnSessionEnded;
        CurrentPage = CreateMainPage(connection);
    }

    /// <summary>
    /// The main screen over the signed-in connection and its services. It raises SignOutRequested
    /// (answered with SignOutAsync) and flags AccountDeleted (answered with AccountDeletedAsync),
    /// and shows its sheets with ShowSheetAsync and its dialogs through this shell.
    /// </summary>
    private ViewModelBase? CreateMainPage(ServerConnection connection)
    {
        var main = new MainViewModel(connection, this, ShowSheetAsync);
        main.SignOutRequested += (_, _) => _ = SignOutAsync();
        main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.AccountDeleted) && main.AccountDeleted)
                _ = AccountDeletedAsync();
        };
        _ = LoadMainAsync(main);
        return main;
    }

    /// <summary>Loads the main screen, then hands it the host's requests (the parked ones too) while it is still shown.</summary>
    private async Task LoadMainAsync(MainViewModel main)
    {
        await main.LoadAsync();
        if (CurrentPage == main) main.AttachPlatformRequests();
    }

    /// <summary>The server refused to renew the session: back to sign-in, saying so.</summary>
    private void OnSessionEnded(object? sender, EventArgs e) =>
        Dispatcher.UIThread.Post(() => _ = SignOutAsync(L.T("Sua sessão expirou. Entre de novo para continuar.")));

    [RelayCommand]
    private Task LogoutAsync() => SignOutAsync();

    /// <summary>Back to sign-in after the account was deleted.</summary>
    public Task AccountDeletedAsync() => SignOutAsync(L.T("A conta foi apagada."));

    /// <summary>
    /// Ends the session (the stored token is cleared and revoked), closes the connection and the
    /// sheets, and shows the sign-in form with message.
    /// </summary>
    public async Task SignOutAsync(string? message = null)
    {
        if (_connection is not { } connection) return;
        _connection = null;
        connection.Session.Ended -= OnSessionEnded;
        var main = CurrentPage as MainViewModel;
        await connection.Session.SignOutAsync();
        // What was kept of this account, and what waited for the server, goes with the session.
        connection.Store.Clear();
        connection.Dispose();
        Sheets.Clear();
        ShowLogin(message, null);
        main?.DetachPlatformRequests();
    }

    /// <summary>Shows a sheet over the current page until it closes.</summary>
    public async Task ShowSheetAsync(SheetViewModel sheet)
    {
        Sheets.Add(sheet);
        try { await sheet.Closed; }
        finally { Sheets.Remove(sheet); }
    }

    private async Task<string?> ShowDialogAsync(DialogViewModel dialog)
    {
        Dialogs.Add(dialog);
        try { return await dialog.Result; }
        finally { Dialogs.Remove(dialog); }
    }

    public async Task<bool> ConfirmAsync(string message, string confirmText, bool destructive = false, string? title = null) =>
        await ShowDialogAsync(new DialogViewModel { Message = message, ConfirmText = confirmText, IsDanger = destructive, Title = title }) is not null;

    public Task AlertAsync(string message, string? detail = null) =>
        ShowDialogAsync(new DialogViewModel { Message = message, Detail = detail, CancelText = null });

    public async Task<int?> ChooseAsync(string title, string message, IReadOnlyList<string> options, string confirmText) =>
        await ShowDialogAsync(new DialogViewModel { Title = title, Message = message, Options = options, ConfirmText = confirmText }) is { } index
            ? int.Parse(index, CultureInfo.InvariantCulture)
            : null;
}
