namespace Raltalix.Core.Interfaces;

using Raltalix.Core.Models;

/// <summary>
/// The read side of board management.
/// </summary>
public interface IBoardQueries
{
    Task<List<Board>> GetBoardsAsync();
    /// <summary>
    /// Scope may be all boards, one board or personal; see BoardRoute.
    /// </summary>
    Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope);
    Task<List<Label>> GetLabelsAsync(TaskScope scope);
    Task<List<BoardField>> GetFieldsAsync(TaskScope scope);
}
