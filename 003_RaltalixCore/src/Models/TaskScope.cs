namespace Raltalix.Core.Models;

/// <summary>
/// Which tasks a view reads: one board's (a null board id is the personal board) or all boards.
/// </summary>
public readonly record struct TaskScope(Guid? BoardId, bool AllBoards)
{
    public static TaskScope All => new(null, true);

    public static TaskScope Board(Guid? boardId) => new(boardId, false);
}
