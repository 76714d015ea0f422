/*
 * Checklist operations: read and add by task id, then rename, tick or delete each item by its own
 * id.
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
