namespace Raltalix.Core.Api;

/// <summary>What changed, so a card that is open can tell why it reloaded.</summary>
public enum LiveChangeKind { Task, Board, Access }

/// <summary>
/// One change somebody else made. The kind and the identity travel with it,
/// so the UI can raise the same notice it raises for its own action.
/// </summary>
/// <param name="Origin">
/// Who made the change, so it can be left out of its own echo.
/// </param>
public record LiveChange(LiveChangeKind Kind, Guid? TaskId, Guid? BoardId, string? Origin);
