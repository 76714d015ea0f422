/*
 * Reads board fields per board or all, and saves a board's fields as one list.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardFieldRepository
{
    Task<List<BoardField>> GetByBoardAsync(Guid? boardId);
    Task<List<BoardField>> GetAllAsync();
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardField> fields);
}
