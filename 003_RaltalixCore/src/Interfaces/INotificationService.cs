/*
 * Caller-facing inbox and preference calls, each acting on the active user only, since none takes
 * a user id. Paging runs backwards by time: leave before null for the newest page, then pass the
 * time of the oldest notification shown for the next one. Each page holds up to limit entries, 50
 * by default.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface INotificationService
{
    /// <summary>The person's notifications, newest first, one page at a time (see docs/pagination.md).</summary>
    Task<List<Notification>> GetAsync(DateTime? before = null, int limit = 50);

    /// <summary>The bell's number is answered here rather than by counting what came back, which nothing after the
    /// first page would stand behind (docs/pagination.md).</summary>
    Task<int> GetUnreadCountAsync();

    Task MarkReadAsync(Guid notificationId);
    Task MarkAllReadAsync();

    /// <summary>Deletes the notifications outright — the inbox is emptied, not archived.</summary>
    Task ClearAllAsync();

    /// <summary>One entry per notification type, every one of them — a type nobody has touched answers with its
    /// default, so the screen never has to know that "nothing stored" and "enabled" are the same thing (see
    /// <see cref="NotificationType"/>).</summary>
    Task<List<NotificationPreference>> GetPreferencesAsync();

    Task SavePreferencesAsync(IReadOnlyList<NotificationPreference> preferences);
}
