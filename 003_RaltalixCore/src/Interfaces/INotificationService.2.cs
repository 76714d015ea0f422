/*
 * The current user's notification feed, unread count, read marks and preferences.
 */
namespace Raltalix.Core.Interfaces;

using Raltalix.Core.Models;

public interface INotificationService
{
    /// <summary>
    /// At most limit notifications, 50 by default, optionally only those before a given time.
    /// </summary>
    Task<List<Notification>> GetAsync(DateTime? before = null, int limit = 50);

    Task<int> GetUnreadCountAsync();

    Task MarkReadAsync(Guid notificationId);

    Task MarkAllReadAsync();

    Task<List<NotificationPreference>> GetPreferencesAsync();

    Task SavePreferencesAsync(IReadOnlyList<NotificationPreference> preferences);
}
