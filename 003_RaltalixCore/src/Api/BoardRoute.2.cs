using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

// The one encoding of a task scope on the wire. A scope crosses the API on
// every board read, and both ends decide what a part of it means - so
// neither end may write it out or parse it themselves.
public static class BoardRoute
{
    public const string Personal = "personal";
    public const string AllBoards = "all";

    /// <summary>
    /// The all-boards flag wins over any board id the scope carries.
    /// </summary>
    public static string For(TaskScope scope) =>
        scope.AllBoards ? AllBoards : For(scope.BoardId);

    /// <summary>
    /// A null board id is the personal scope, written as "personal".
    /// </summary>
    public static string For(Guid? boardId) => boardId?.ToString() ?? Personal;

    /// <summary>
    /// Returns false for null, empty or anything that is neither a keyword nor a Guid, and scope is
    /// then default.
    /// </summary>
    public static bool TryParse(string? value, out TaskScope scope)
    {
        // Keywords are matched first, so the literal strings "all" and "personal" never reach Guid
        // parsing.
        scope = value switch
        {
            AllBoards => TaskScope.All,
            Personal => TaskScope.Board(null),
            _ when Guid.TryParse(value, out var id) => TaskScope.Board(id),
            _ => default
        };

        // The Guid is parsed a second time here, so success is decided apart from the value the
        // switch assigned.
        return value is AllBoards or Personal || Guid.TryParse(value, out _);
    }
}
