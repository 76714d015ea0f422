/*
 * Read-only lookups for selectors: the boards to offer, plus the columns, labels and fields for a
 * given TaskScope.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardQueries
{
    /// <summary>
    /// The boards to offer in a selector.
    /// </summary>
    Task<List<Board>> GetBoardsAsync();

    Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope);
    Task<List<Label>> GetLabelsAsync(TaskScope scope);
    Task<List<BoardField>> GetFieldsAsync(TaskScope scope);
}
