using Raltalix.Core.Enums;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Interfaces;

/// <summary>Who learns about a change: the people a task or board is already about (see docs/notifications.md). The
/// person who made the change is excluded from it.</summary>
public interface INotifier
{
    /// <summary>Something about the task — an assignment, a move, a comment — goes to everyone who knows about it
    /// already, except <paramref name="except"/>.</summary>
    Task TaskAsync(Guid taskId, NotificationType type, Localized message, IReadOnlyCollection<Guid>? except = null);

    /// <summary>Something about the task told only to the named people — such as those it was just shared
    /// with.</summary>
    Task TaskToAsync(Guid taskId, IReadOnlyCollection<Guid> userIds, NotificationType type, Localized message);

    /// <summary>About a board rather than a task on it — shared with someone, handed over, archived or restored — told
    /// to the one person it concerns.</summary>
    Task BoardToAsync(Guid boardId, Guid userId, NotificationType type, Localized message);

    /// <summary>Something about the task that the service itself did rather than a person, so there is no author to
    /// leave out.</summary>
    Task SystemTaskAsync(Guid taskId, NotificationType type, Localized message);

    /// <summary>Told to the person themselves (US-119).</summary>
    Task UserToAsync(Guid userId, NotificationType type, Localized message);
}
