/*
 * Stand-in for the app's API server: notification inboxes and preferences over the in-memory
 * store. A task's audience is everyone who knows about it (its people and whoever it is assigned
 * to), a board's its people. Only preferences somebody changed are kept; the inbox calls act on
 * the person of the request alone.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class NotificationRepository(Store store, ICurrentUserContext user, IClock clock) : INotificationRepository
{
    public Task<(string subject, List<NotificationRecipient> audience)?> GetTaskAudienceAsync(Guid taskId)
    {
        lock (store.Gate)
        {
            if (store.Tasks.FirstOrDefault(t => t.Id == taskId) is not { } task)
                return Task.FromResult<(string, List<NotificationRecipient>)?>(null);
            var ids = store.TaskPeople(task).Select(p => p.UserId).ToList();
            if (task.AssignedToUserId is { } assignee && !ids.Contains(assignee))
                ids.Add(assignee);
            return Task.FromResult<(string, List<NotificationRecipient>)?>((task.Title, Recipients(ids)));
        }
    }

    public Task<(string subject, List<NotificationRecipient> audience)?> GetBoardAudienceAsync(Guid boardId)
    {
        lock (store.Gate)
            return Task.FromResult<(string, List<NotificationRecipient>)?>(store.Boards.FirstOrDefault(b => b.Id == boardId) is { } board
                ? (board.Name, Recipients(store.BoardPeople(board).Select(p => p.UserId)))
                : null);
    }

    public Task<Dictionary<Guid, NotificationPreference>> GetPreferencesAsync(IEnumerable<Guid> userIds, NotificationType type)
    {
        lock (store.Gate)
            return Task.FromResult(userIds.Distinct()
                .Where(id => store.NotificationPreferences.ContainsKey((id, type)))
                .ToDictionary(id => id, id => store.NotificationPreferences[(id, type)]));
    }

    public Task AddAsync(IEnumerable<(Guid userId, Notification notification)> notifications)
    {
        lock (store.Gate)
            foreach (var (userId, notification) in notifications)
            {
                var stored = Store.Copy(notification);
                stored.Id = Guid.NewGuid();
                stored.CreatedAt = clock.UtcNow;
                store.Notifications.Add(new StoredNotification(userId, stored));
            }
        return Task.CompletedTask;
    }

    public Task<List<Notification>> GetMineAsync(DateTime? before, int limit)
    {
        lock (store.Gate)
            return Task.FromResult(Mine().Where(n => before is not { } b || n.CreatedAt < b.ToUniversalTime())
                .OrderByDescending(n => n.CreatedAt).Take(limit).Select(Store.Copy).ToList());
    }

    public Task<int> CountUnreadAsync()
    {
        lock (store.Gate)
            return Task.FromResult(Mine().Count(n => !n.IsRead));
    }

    public Task MarkReadAsync(Guid notificationId)
    {
        lock (store.Gate)
            (Mine().FirstOrDefault(n => n.Id == notificationId) ?? throw new NotFoundException(L.T("Não encontrado."))).IsRead = true;
        return Task.CompletedTask;
    }

    public Task MarkAllReadAsync()
    {
        lock (store.Gate)
            foreach (var notification in Mine())
                notification.IsRead = true;
        return Task.CompletedTask;
    }

    public Task ClearAllAsync()
    {
        lock (store.Gate)
            store.Notifications.RemoveAll(n => n.UserId == user.UserId);
        return Task.CompletedTask;
    }

    public Task<List<NotificationPreference>> GetMyPreferencesAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.NotificationPreferences.Where(p => p.Key.UserId == user.UserId).Select(p => p.Value).ToList());
    }

    public Task SaveMyPreferencesAsync(IEnumerable<NotificationPreference> preferences)
    {
        lock (store.Gate)
            foreach (var preference in preferences)
                store.NotificationPreferences[(user.UserId, preference.Type)] = preference;
        return Task.CompletedTask;
    }

    private IEnumerable<Notification> Mine() =>
        store.Notifications.Where(n => n.UserId == user.UserId).Select(n => n.Notification);

    private List<NotificationRecipient> Recipients(IEnumerable<Guid> userIds) =>
        userIds.Select(store.User).OfType<User>()
            .Select(u => new NotificationRecipient(u.Id, u.Name, u.Email, u.Language ?? L.DefaultLanguage)).ToList();
}
