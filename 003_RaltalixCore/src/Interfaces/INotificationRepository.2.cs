using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Reads and writes the in-app notification feed.
/// </summary>
public interface INotificationRepository
{
    // Who a task or board notification is about. Whether each of them has
    // turned that kind off is read separately, through GetPreferencesAsync.
    Task<(string Title, List<NotificationRecipient> Recipients)?> GetTaskAudienceAsync(Guid taskId);

    /// <summary>
    /// Null when the board does not exist.
    /// </summary>
    Task<(string Title, List<NotificationRecipient> Recipients)?> GetBoardAudienceAsync(Guid boardId);

    /// <summary>
    /// Users with nothing stored for this type are missing from the dictionary, so the caller picks
    /// the default.
    /// </summary>
    Task<Dictionary<Guid, NotificationPreference>> GetPreferencesAsync(IEnumerable<Guid> userIds, NotificationType type);

    // Each notification is written to the tenant it is paired with.
    Task AddAsync(IEnumerable<(Guid TenantId, Notification Notification)> notifications);

    Task<List<Notification>> GetMineAsync(DateTime? before, int limit);
    Task<int> CountUnreadAsync();
    Task MarkReadAsync(Guid notificationId);
    Task MarkAllReadAsync();

    Task<List<NotificationPreference>> GetMyPreferencesAsync();
    Task SaveMyPreferencesAsync(IEnumerable<NotificationPreference> preferences);
}

/// <summary>
/// The one place a notification is fanned out from. INotificationRepository is
/// the storage underneath this.
///
/// Each method resolves the affected people, builds one Notification per
/// recipient the user's preferences allow, and writes them through
/// INotificationRepository.
/// </summary>
public interface INotifier
{
    /// <summary>Fans out to everyone who can see the task, except whoever triggered it.</summary>
    Task TaskAsync(Guid taskId, NotificationType type, Localized message, IReadOnlyCollection<Guid>? except = null);

    /// <summary>
    /// Tells exactly these people - and still skips silenced types and
    /// whoever triggered it.
    /// </summary>
    Task TaskToAsync(Guid taskId, IReadOnlyCollection<Guid> userIds, NotificationType type, Localized message);

    /// <summary>Tells one specific person about a change to a board.</summary>
    Task BoardToAsync(Guid boardId, Guid userId, NotificationType type, Localized message);

    /// <summary>
    /// The same fan-out as TaskAsync, but for a change no person made - so
    /// nothing to leave out.
    /// </summary>
    Task SystemTaskAsync(Guid taskId, NotificationType type, Localized message);

    /// <summary>One specific person - an invitation, no task or board involved.</summary>
    Task UserToAsync(Guid userId, NotificationType type, Localized message);
}
