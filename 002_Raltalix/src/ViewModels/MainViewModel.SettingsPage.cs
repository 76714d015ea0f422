/*
 * The main screen's way into the settings page and what the page hands back: the profile and
 * notifications buttons of the top bar, the settings page itself (SettingsPage, which the window
 * shows over the boards), the ops panel as a sheet, and the reloads after the page closes (the
 * person, the plan, the connected assistants). The notifications sheet opens what was tapped: the
 * task (its board chosen first when it is not on screen) or the board.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class MainViewModel
{
    private AuthSession _auth = null!;
    private ManageTeamsUi _manageTeamsUi = null!;
    private HttpOpsService _ops = null!;
    private IReadOnlyList<OpsSectionInfo> _opsSections = [];
    private List<ConnectedAppInfo> _connectedApps = [];

    /// <summary>The services the settings page uses, from the signed-in connection.</summary>
    private void UseSettingsServices(ServerConnection connection)
    {
        _auth = connection.Session;
        _ops = connection.Ops;
        _manageTeamsUi = new ManageTeamsUi(_companies, _notifications, _ops, _photos, _dialogService, _showSheet,
            () => _currentUserId, () => _opsSections);
    }

    /// <summary>The phone layout: the profile opens as a sheet. The desktop window is never compact.</summary>
    public bool IsCompact { get; set; }

    /// <summary>The settings page while it is open; the window shows it over the boards.</summary>
    [ObservableProperty] private SheetViewModel? _settingsPage;

    /// <summary>Set once the password was changed in the profile (the session was renewed with it).</summary>
    public bool PasswordChanged { get; private set; }

    /// <summary>The stored session now rests on the new password.</summary>
    public bool PasswordBecameValid { get; private set; }

    /// <summary>The signed-in person's initials, on the top bar's profile button.</summary>
    [ObservableProperty] private AvatarViewModel? _userAvatar;

    /// <summary>Whether the bell has a count to show.</summary>
    public bool HasUnread => UnreadCount > 0;

    partial void OnUnreadCountChanged(int value) => OnPropertyChanged(nameof(HasUnread));

    [RelayCommand]
    private Task OpenSettingsPage() => OpenProfileAsync(null);

    private void CloseSettings() => SettingsPage?.CancelCommand.Execute(null);

    private void OpenSettings(SettingsSection section) => _ = OpenProfileAsync(section);

    private void OpenOps()
    {
        var ops = _manageTeamsUi.CreateOps();
        ops.LoadCommand.Execute(null);
        _ = ShowSheetAsync(ops);
    }

    /// <summary>The person again (the name on the cards and the top bar), and whether the ops panel is theirs.</summary>
    private async Task LoadUserAsync()
    {
        bool renamed;
        try
        {
            var me = await _api.GetMeAsync();
            _opsSections = await _ops.GetSectionsAsync();
            renamed = me.Name != _userName;
            _userName = me.Name;
            UserAvatar = new AvatarViewModel(me.Name);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // The top bar keeps what it showed.
            return;
        }
        // The cards show the person's own name, so a new one redraws them.
        if (!renamed) return;
        _cardCache.Clear();
        await LoadTasksAsync();
    }

    /// <summary>The plan again: what it allows decides whether boards can still be created.</summary>
    private async Task LoadPlanAsync()
    {
        try
        {
            _plan = await _api.GetPlanAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            return;
        }
        OnPropertyChanged(nameof(BoardLimitText));
    }

    /// <summary>The assistants connected to the account, which the assistants sheet offers.</summary>
    private async Task RefreshAssistantsAsync()
    {
        try
        {
            _connectedApps = await _api.GetConnectedAppsAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // The sheet offers the ones read last.
        }
    }

    /// <summary>The assistants sheet, with requests ready for the board on screen.</summary>
    [RelayCommand]
    private async Task OpenAssistantsAsync()
    {
        await RefreshAssistantsAsync();
        var board = SelectedBoard is { IsAllBoards: false } selected ? selected.Name : null;
        await ShowSheetAsync(new AssistantsViewModel(_connectedApps, board, _api.McpUrl?.AbsoluteUri ?? string.Empty,
            ClientSettings.Load().LastAssistant));
    }

    /// <summary>The notifications; once one is tapped, what it is about opens.</summary>
    [RelayCommand]
    private async Task OpenNotificationsAsync()
    {
        var sheet = new NotificationsViewModel(_notifications, _photos, _dialogService);
        try
        {
            await sheet.LoadCommand.ExecuteAsync(null);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            return;
        }
        await ShowSheetAsync(sheet);
        await RefreshUnreadAsync();
        if (sheet.Chosen is { } chosen) await OpenNotifiedAsync(chosen);
    }

    /// <summary>
    /// Opens the notification's task, choosing its board first when the task is not on screen; or
    /// its board. A board missing from the list (shared since it was read) is chosen by reading the
    /// boards again.
    /// </summary>
    private async Task OpenNotifiedAsync(Notification notification)
    {
        if (notification.BoardId is { } sharedId && BoardFor(sharedId) is null)
            await LoadBoardsAsync(sharedId, false);
        else if (notification.TaskId is null)
        {
            if (notification.BoardId is { } boardId && BoardFor(boardId) is { } board) await SelectBoardAsync(board);
            return;
        }
        if (notification.TaskId is not { } taskId) return;
        if (!_loadedCards.Any(c => c.Task.Id == taskId)
            && (BoardFor(notification.BoardId) ?? Boards.FirstOrDefault(b => b.IsPersonal)) is { } home)
            await SelectBoardAsync(home);
        if (_loadedCards.FirstOrDefault(c => c.Task.Id == taskId) is { } card)
            _ = OpenTaskAsync(card);
    }
}
