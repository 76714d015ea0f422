using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardRepository
{
    Task<Board> GetByIdAsync(Guid id);
    Task<List<Board>> GetAllAsync(bool includeDeleted = false);
    Task AddAsync(Board board);
    Task UpdateAsync(Board board);
    /// <summary>
    /// Soft delete keeps tasks, unlike DeleteAsync, and GetAllAsync hides them unless
    /// includeDeleted is set.
    /// </summary>
    Task SoftDeleteAsync(Guid id);

    // Hard-deletes the board and returns the ids of the tasks that went with it,
    // so the caller can follow up with per-task side effects (attachment files
    // on disk, comment attachments, notifications) without rediscovering what
    // those tasks were.
    Task<List<Guid>> DeleteAsync(Guid id);
}
