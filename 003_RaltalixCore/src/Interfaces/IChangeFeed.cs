namespace Raltalix.Core.Interfaces;

/// <summary>The client end of the live-update channel. Every successful committed change is announced on it so other
/// open clients — and other devices of the same user — refresh without being asked.
///
/// Notices carry only identifiers, deliberately: a notice reaches more than one person, so naming no data means nobody
/// learns what the change was, only that they may be able to look again. Anything sent with one — the tenant, the
/// acting connection — is added by the sending side, never taken from here.</summary>
public interface IChangeFeed
{
    /// <summary>A task changed (created, edited, moved, completed, archived, shared, commented on…) — every client that
    /// may see it is told to refresh it.</summary>
    Task TaskChangedAsync(Guid taskId);

    /// <summary>A board's own shape changed (its columns, its settings, whether it is archived) — every client showing
    /// it is told to refresh. Null names the personal board.</summary>
    Task BoardChangedAsync(Guid? boardId);

    /// <summary>What someone may be able to see changed wholesale (their own boards, the people they may share with, a
    /// colleague joining the company) — every client of theirs reads it again.</summary>
    Task AccessChangedAsync(Guid userId);

    /// <summary>A client reports that someone is typing in a task's chat box. Nothing is changed and nothing is stored
    /// — it is only passed on to the other clients that have that task open, so their composer can say so.</summary>
    Task TypingAsync(Guid taskId);
}
