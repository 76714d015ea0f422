/*
 * Signals for live task-list watchers: a change with its kind, affected task, board and origin,
 * and a typing notice.
 */
namespace Raltalix.Core.Api;

/// <summary>
/// Change signal for live-watched task lists, with the origin of the change.
/// </summary>
public record LiveChange(
    LiveChangeKind Kind,
    Guid? TaskId,
    Guid? BoardId,
    string? Origin);

/// <summary>Typing signal for a task; name = display name.</summary>
public record LiveTyping(Guid TaskId, Guid UserId, string Name);

public sealed record OpsSectionsResponse(List<OpsSectionInfo> Sections);
public sealed record OpsSectionInfo(string Path, string Title);
