namespace Raltalix.Core.Interfaces;

using Raltalix.Core.Models;
using Raltalix.Core.Services;

/// <summary>
/// The one set of board-management calls, used by every client.
/// </summary>
public interface IBoardService
{
    Task<Board> CreateBoardAsync(string name);
    /// <summary>
    /// A null board id saves the personal board's settings.
    /// </summary>
    Task SaveAsync(Guid? boardId, BoardSettings settings);
    /// <summary>
    /// Archiving is a soft delete; DeleteBoardAsync removes for good.
    /// </summary>
    Task ArchiveBoardAsync(Guid boardId);
    Task DeleteBoardAsync(Guid boardId);
    Task MoveColumnAsync(Guid columnId, Guid? targetBoardId);
}
