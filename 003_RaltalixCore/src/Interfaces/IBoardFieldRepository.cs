/*
 * Reads a board's own fields and replaces them as a whole set, with a nullable board id as in the
 * column repository.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardFieldRepository
{
    /// <summary>
    /// A board's own fields.
    /// </summary>
    Task<List<BoardField>> GetByBoardAsync(Guid? boardId);
    Task<List<BoardField>> GetAllAsync();

    /// <summary>Replaces a board's own fields.</summary>
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardField> fields);
}
