/*
 * Reads board columns by id, board, task or all, and saves a board's columns as one list; a null
 * board id is the personal scope.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardColumnRepository
{
    Task<BoardColumn> GetByIdAsync(Guid id);
    Task<List<BoardColumn>> GetByBoardAsync(Guid? boardId);
    Task<List<BoardColumn>> GetByTaskAsync(Guid taskId);
    Task<List<BoardColumn>> GetAllAsync();
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardColumn> columns);
    Task<List<Guid>> MoveToBoardAsync(Guid columnId, Guid? targetBoardId);
}
