/*
 * Storage contract for a task's checklist items. Items are read per task or by their own id, and
 * each change touches one item at a time: add, rename, tick or delete.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Где хранится чек-лист (см. docs/checklists.md).</summary>
public interface IChecklistRepository
{
    /// <summary>Все пункты задачи — невыполненные первыми, в своём порядке, затем выполненные.</summary>
    Task<List<ChecklistItem>> GetByTaskAsync(Guid taskId);
    Task<ChecklistItem?> GetByIdAsync(Guid itemId);
    Task AddAsync(ChecklistItem item);
    Task RenameAsync(Guid itemId, string text);
    Task SetDoneAsync(Guid itemId, bool done);
    Task DeleteAsync(Guid itemId);
}
