/*
 * Declares the board operations a caller can ask for: creating a board and saving its settings,
 * archiving, restoring and deleting a whole board, and moving, archiving and restoring single
 * columns.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

public interface IBoardService
{
    Task<Board> CreateBoardAsync(string name);
    Task SaveAsync(Guid? boardId, BoardSettings settings);

    Task ArchiveBoardAsync(Guid boardId);
    Task<List<Board>> GetArchivedBoardsAsync();
    Task RestoreBoardAsync(Guid boardId);
    Task DeleteBoardAsync(Guid boardId);

    Task MoveColumnAsync(Guid columnId, Guid? targetBoardId);

    Task<int> ArchiveColumnAsync(Guid columnId);
    Task<int> RestoreColumnAsync(Guid columnId);
    Task<List<ArchivedColumn>> GetArchivedColumnsAsync(Guid? boardId);
}
