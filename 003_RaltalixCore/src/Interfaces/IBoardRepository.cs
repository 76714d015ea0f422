/*
 * Board storage where soft delete and restore are kept apart from DeleteAsync, which removes a
 * board outright with its tasks, columns and labels and returns a list of ids.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IBoardRepository
{
    Task<Board?> GetByIdAsync(Guid id);
    Task<List<Board>> GetAllAsync(bool includeDeleted = false);
    Task AddAsync(Board board);
    Task UpdateAsync(Board board);
    Task SoftDeleteAsync(Guid id);
    Task RestoreAsync(Guid id);

    /// <summary>
    /// Removes a board along with its tasks, columns and labels.
    /// </summary>
    Task<List<Guid>> DeleteAsync(Guid id);
}
