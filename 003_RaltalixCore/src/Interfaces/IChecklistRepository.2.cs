/*
 * Stores a task's checklist items: read by task or id, add, rename, tick or untick, and delete.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IChecklistRepository
{
    Task<List<ChecklistItem>> GetByTaskAsync(Guid taskId);
    Task<ChecklistItem> GetByIdAsync(Guid itemId);
    Task AddAsync(ChecklistItem item);
    Task RenameAsync(Guid itemId, string text);
    Task SetDoneAsync(Guid itemId, bool done);
    Task DeleteAsync(Guid itemId);
}
