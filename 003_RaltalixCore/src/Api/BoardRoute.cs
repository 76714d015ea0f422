/*
 * Maps a task scope to a single route segment and back, so every board view can be addressed by
 * URL alone.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>
/// Board route segment conventions, client and server. <see cref="Personal"/> and
/// <see cref="AllBoards"/> are reserved names and cannot be board ids, so a route segment tells
/// the three entry modes apart with no query flag.
/// </summary>
public static class BoardRoute
{
    public const string Personal = "personal";
    public const string AllBoards = "all";

    /// <summary>
    /// The all-boards flag takes precedence over any board id; otherwise the id, or personal, is
    /// used.
    /// </summary>
    public static string For(TaskScope scope)
        => scope.AllBoards ? AllBoards : For(scope.BoardId);

    /// <summary>
    /// A null id means the personal list, so For(null) gives "personal".
    /// </summary>
    public static string For(Guid? boardId)
        => boardId?.ToString() ?? Personal;

    /// <summary>
    /// Segment to scope; false unless value is AllBoards, Personal, or a GUID.
    /// </summary>
    public static bool TryParse(string value, out TaskScope scope)
    {
        // Matching is ordinal and case-sensitive, so "Personal" does not match the reserved name
        // and, not being a GUID, fails.
        switch (value)
        {
            case AllBoards:
                scope = TaskScope.All;
                return true;
            case Personal:
                scope = TaskScope.Board(null);
                return true;
            default:
                if (Guid.TryParse(value, out var id))
                {
                    scope = TaskScope.Board(id);
                    return true;
                }
                scope = default;
                return false;
        }
    }
}
