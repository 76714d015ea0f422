/*
 * Loads the person's notifications page by page from the notification service, wraps each one in
 * an item view model with an avatar when an actor is known, and keeps HasMore and IsEmpty in step
 * with the list. Later pages are requested with the CreatedAt of the last item shown as the
 * cursor. Marking read, clearing and opening call the service first and only then update the local
 * items. Opening an item that points at a task, a board or a celebration stores it in Chosen and
 * closes the sheet, so the caller can navigate.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>Every notification of the signed-in person, newest first — rendered where
/// tapping one can open what it is about (a task, a board, or recognition).</summary>
public partial class NotificationsViewModel : SheetViewModel
{
    private const int PageSize = 50;

    private readonly INotificationService _notifications;
    private readonly UserPhotos _photos;
    private readonly IDialogService _dialogs;
    public NotificationsViewModel(
        INotificationService notifications,
        UserPhotos photos,
        IDialogService dialogs)
    {
        _notifications = notifications;
        _photos = photos;
        _dialogs = dialogs;
    }

    public override string Title => L.T("Notificações");

    public ObservableCollection<NotificationItemViewModel> Items { get; } = [];

    [ObservableProperty]
    public partial bool HasMore { get; set; }

    [ObservableProperty]
    public partial bool IsEmpty { get; set; }

    /// <summary>What the person tapped, for the screen to jump to once dismissed.</summary>
    public Notification? Chosen { get; private set; }

    [RelayCommand]
    private async Task LoadAsync()
    {
        // A null cursor asks for the newest page, and the list is replaced rather than appended
        // to, so reloading also resets paging.
        List<Notification> page = await _notifications.GetAsync(null, PageSize);
        Items.Clear();
        foreach (Notification notification in page) Items.Add(ToItem(notification));
        // A full page is the only sign that more may exist: 50 back gives true, 37 back gives
        // false.
        HasMore = page.Count == PageSize;
        IsEmpty = Items.Count == 0;
    }

    [RelayCommand]
    private async Task LoadMoreAsync()
    {
        // With no last item there is no cursor, so LoadAsync has to fill the list first.
        if (Items.Count == 0) return;
        List<Notification> page = await _notifications.GetAsync(
            Items[^1].Notification.CreatedAt, PageSize);
        foreach (Notification notification in page) Items.Add(ToItem(notification));
        // IsEmpty is left alone here because this method only ever adds items.
        HasMore = page.Count == PageSize;
    }

    /// <summary>Adds a pushed notification that arrived while the list is open.</summary>
    public void Prepend(NotificationItemViewModel item)
    {
        // Matching on Id keeps a push for an already loaded notification from showing twice; the
        // check scans the whole list.
        if (Items.Any(existing => existing.Notification.Id == item.Notification.Id)) return;
        Items.Insert(0, item);
        IsEmpty = false;
    }

    [RelayCommand]
    private async Task MarkAllReadAsync()
    {
        await _notifications.MarkAllReadAsync();
        // Local flags change only after the service call returns, so a failed call leaves them as
        // they were.
        foreach (NotificationItemViewModel item in Items) item.IsUnread = false;
    }

    [RelayCommand]
    private async Task ClearAllAsync()
    {
        // An empty list skips the dialog, and declining the confirmation leaves both the server
        // and the list untouched.
        if (Items.Count == 0 || !await DeleteConfirmation.ConfirmDeleteAsync(
            _dialogs,
            L.T("Limpar todas as notificações? Elas somem desta lista e não dá para desfazer."),
            L.T("Limpar")))
        {
            return;
        }
        await _notifications.ClearAllAsync();
        Items.Clear();
        HasMore = false;
        IsEmpty = true;
    }

    [RelayCommand]
    private async Task OpenAsync(NotificationItemViewModel item)
    {
        // Only unread items reach the service.
        if (item.IsUnread)
        {
            await _notifications.MarkReadAsync(item.Notification.Id);
            item.IsUnread = false;
        }
        // Any other notification is only marked read, and the sheet stays open.
        if (item.Notification.TaskId != null
            || item.Notification.BoardId != null
            || item.Notification.Type == NotificationType.Celebration)
        {
            Chosen = item.Notification;
            Close();
        }
    }

    /// <summary>
    /// An avatar is built only when there is an actor id; a missing actor name falls back to "?".
    /// </summary>
    private NotificationItemViewModel ToItem(Notification notification) => new(
        notification,
        notification.ActorUserId is { } actor
            ? _photos.Avatar(actor, notification.ActorName ?? "?",
                notification.ActorPhotoUpdatedAt)
            : null);
}
