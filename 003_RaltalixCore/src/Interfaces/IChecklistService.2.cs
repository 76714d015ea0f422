/*
 * Checklist calls for a task; adding returns the created item, while other edits address an item
 * by its id.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IChecklistService
{
    Task<List<ChecklistItem>> GetAsync(Guid taskId);
    Task<ChecklistItem> AddAsync(Guid taskId, string text);
    Task RenameAsync(Guid itemId, string text);
    Task SetDoneAsync(Guid itemId, bool done);
    Task DeleteAsync(Guid itemId);
}
