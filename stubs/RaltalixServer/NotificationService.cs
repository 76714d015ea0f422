/*
 * Stand-in for the app's API server: who is told about a change (INotifier) and the inbox itself
 * (INotificationService). A notice goes to the people who already know about the task or board,
 * never to the person who made the change, and only to those who have not turned that type off in
 * the app. Its text is the message in the recipient's language, with {{actor}}, {{task}} and
 * {{board}} filled in. Nothing is mailed. Preferences are answered for every type, a type nobody
 * changed being on.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class Notifier(INotificationRepository notifications, IUserRepository users, ICurrentUserContext current, Store store) : INotifier
{
    public async Task TaskAsync(Guid taskId, NotificationType type, Localized message, IReadOnlyCollection<Guid>? except = null)
    {
        if (await notifications.GetTaskAudienceAsync(taskId) is { } audience)
            await SendAsync(audience.subject, audience.audience.Where(r => except?.Contains(r.UserId) != true), type, message, taskId, current.UserId);
    }

    public async Task TaskToAsync(Guid taskId, IReadOnlyCollection<Guid> userIds, NotificationType type, Localized message)
    {
        if (await notifications.GetTaskAudienceAsync(taskId) is { } audience)
            await SendAsync(audience.subject, audience.audience.Where(r => userIds.Contains(r.UserId)), type, message, taskId, current.UserId);
    }

    public async Task BoardToAsync(Guid boardId, Guid userId, NotificationType type, Localized message)
    {
        if (await notifications.GetBoardAudienceAsync(boardId) is { } audience)
            await SendAsync(audience.subject, audience.audience.Where(r => r.UserId == userId), type, message, null, current.UserId, boardId);
    }

    public async Task SystemTaskAsync(Guid taskId, NotificationType type, Localized message)
    {
        if (await notifications.GetTaskAudienceAsync(taskId) is { } audience)
            await SendAsync(audience.subject, audience.audience, type, message, taskId, null);
    }

    public async Task UserToAsync(Guid userId, NotificationType type, Localized message)
    {
        if (await users.GetByIdAsync(userId) is { } user)
            await SendAsync(string.Empty, [new NotificationRecipient(user.Id, user.Name, user.Email, user.Language ?? L.DefaultLanguage)],
                type, message, null, null);
    }

    private async Task SendAsync(string subject, IEnumerable<NotificationRecipient> recipients, NotificationType type, Localized message,
        Guid? taskId, Guid? actorId, Guid? boardId = null)
    {
        var to = recipients.Where(r => r.UserId != actorId).ToList();
        var preferences = await notifications.GetPreferencesAsync(to.Select(r => r.UserId), type);
        var actor = actorId is { } id ? await users.GetByIdAsync(id) : null;
        if (taskId is { } task)
            lock (store.Gate)
                boardId = store.Tasks.FirstOrDefault(t => t.Id == task)?.BoardId;
        await notifications.AddAsync(to.Where(r => preferences.GetValueOrDefault(r.UserId)?.InApp != false).Select(r => (r.UserId, new Notification
        {
            Type = type,
            Message = message.In(r.Language).Replace("{{actor}}", actor?.Name ?? string.Empty)
                .Replace("{{task}}", subject).Replace("{{board}}", subject),
            TaskId = taskId,
            BoardId = boardId,
            ActorUserId = actor?.Id,
            ActorName = actor?.Name,
        })));
    }
}

public sealed class NotificationService(INotificationRepository notifications) : INotificationService
{
    public Task<List<Notification>> GetAsync(DateTime? before = null, int limit = 50) => notifications.GetMineAsync(before, limit);

    public Task<int> GetUnreadCountAsync() => notifications.CountUnreadAsync();

    public Task MarkReadAsync(Guid notificationId) => notifications.MarkReadAsync(notificationId);

    public Task MarkAllReadAsync() => notifications.MarkAllReadAsync();

    public Task ClearAllAsync() => notifications.ClearAllAsync();

    public async Task<List<NotificationPreference>> GetPreferencesAsync()
    {
        var stored = await notifications.GetMyPreferencesAsync();
        return Enum.GetValues<NotificationType>()
            .Select(type => stored.FirstOrDefault(p => p.Type == type) ?? new NotificationPreference(type, InApp: true, Email: true)).ToList();
    }

    public Task SavePreferencesAsync(IReadOnlyList<NotificationPreference> preferences) => notifications.SaveMyPreferencesAsync(preferences);
}
