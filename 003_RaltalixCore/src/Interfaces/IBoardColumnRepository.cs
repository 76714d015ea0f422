/*
 * Loads and saves board columns, with nullable board ids throughout. Saving replaces a board's
 * whole column set. Move, archive and restore each return a list of ids.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardColumnRepository
{
    Task<BoardColumn?> GetByIdAsync(Guid id);

    /// <summary>
    /// A board's columns.
    /// </summary>
    Task<List<BoardColumn>> GetByBoardAsync(Guid? boardId);
    /// <summary>
    /// Columns reached through one task, and every column whatever its board.
    /// </summary>
    Task<List<BoardColumn>> GetByTaskAsync(Guid taskId);
    Task<List<BoardColumn>> GetAllAsync();

    /// <summary>
    /// Replaces a board's columns.
    /// </summary>
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardColumn> columns);

    /// <summary>
    /// Moves a column to another board.
    /// </summary>
    Task<List<Guid>> MoveToBoardAsync(Guid columnId, Guid? targetBoardId);

    /// <summary>
    /// A board's archived columns.
    /// </summary>
    Task<List<ArchivedColumn>> GetArchivedAsync(Guid? boardId);

    /// <summary>
    /// Archives a column.
    /// </summary>
    Task<List<Guid>> ArchiveAsync(Guid columnId);

    /// <summary>
    /// Puts an archived column back on its board.
    /// </summary>
    Task<List<Guid>> RestoreAsync(Guid columnId);
}
