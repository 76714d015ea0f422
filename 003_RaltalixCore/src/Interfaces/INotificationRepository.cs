/*
 * Storage contract behind notifications. On the sending path it reads a task's or board's subject
 * and audience, then looks up only the changed preferences of those people for one type, then
 * writes the notifications in one batch. On the reading path it serves the caller's own inbox by
 * page, unread count, read marks and clearing, plus their stored preferences. A missing preference
 * entry means the type's default, so callers must fill in defaults themselves.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Where the notification inbox and each person's delivery preferences are kept.</summary>
public interface INotificationRepository
{
    /// <summary>What telling somebody about the task involves: its title as the subject, and the people who know
    /// about it. Null when the task does not exist.</summary>
    Task<(string subject, List<NotificationRecipient> audience)?> GetTaskAudienceAsync(Guid taskId);

    /// <summary>The board's title as the subject, and the people who know about it. Null when the board does not
    /// exist.</summary>
    Task<(string subject, List<NotificationRecipient> audience)?> GetBoardAudienceAsync(Guid boardId);

    /// <summary>What each of the people wants to receive for the type they are about to be told of (US-146). Only
    /// preferences somebody has changed are in it; a missing one is the type's default.</summary>
    Task<Dictionary<Guid, NotificationPreference>> GetPreferencesAsync(IEnumerable<Guid> userIds, NotificationType type);

    /// <summary>Stores the notifications, each for its person. The repository stamps when each was written rather
    /// than taking it from the caller (G-151).</summary>
    Task AddAsync(IEnumerable<(Guid userId, Notification notification)> notifications);

    /// <summary>The person's own notifications, newest first, as read through the scope in force.</summary>
    Task<List<Notification>> GetMineAsync(DateTime? before, int limit);

    /// <summary>
    /// Counts all of the caller's unread notifications, not just those on one page.
    /// </summary>
    Task<int> CountUnreadAsync();

    /// <summary>Marks one notification read; a notification that is not the caller's is simply not found.</summary>
    Task MarkReadAsync(Guid notificationId);

    /// <summary>
    /// Marks every one of the caller's notifications as read in one call.
    /// </summary>
    Task MarkAllReadAsync();

    /// <summary>Deletes all the person's notifications.</summary>
    Task ClearAllAsync();

    /// <summary>The caller's own preferences — a missing type is not stored here, it is the type's default (US-146).</summary>
    Task<List<NotificationPreference>> GetMyPreferencesAsync();

    /// <summary>
    /// No user id is taken, so the preferences saved are always the caller's own.
    /// </summary>
    Task SaveMyPreferencesAsync(IEnumerable<NotificationPreference> preferences);
}
