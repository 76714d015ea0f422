/*
 * Storage contract for tasks. Reads range from one task by id to whole scopes, due and overdue
 * lists, comment search, recent changes and shares. Writes cover saving the whole row with an
 * optional version check, soft and hard deletion, moving and placing in columns and boards,
 * completion, repeat occurrences, labels and field values. Dates are passed in by the caller, so
 * what counts as today is decided above the repository.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ITaskRepository
{
    /// <summary>
    /// The result is nullable, so callers must handle an id that finds no task.
    /// </summary>
    Task<TaskItem?> GetByIdAsync(Guid id);

    /// <summary>
    /// Soft-deleted tasks stay out unless includeDeleted is true.
    /// </summary>
    Task<List<TaskItem>> GetAllAsync(bool includeDeleted = false);

    /// <summary>The tasks the caller may see in that scope — its own plus everything shared with them — soft-deleted and
    /// archived ones excluded unless <paramref name="includeDeleted"/> (see docs/sharing.md). Naming a board or column
    /// by an id learned elsewhere brings back nothing beyond what the caller may see (G-099).</summary>
    Task<List<TaskItem>> GetByScopeAsync(TaskScope scope, bool includeDeleted = false);

    /// <summary>The tasks in the scope due on <paramref name="date"/>.</summary>
    Task<List<TaskItem>> GetDueOnAsync(DateOnly date, TaskScope scope);

    /// <summary>The tasks in the scope whose due date is before <paramref name="today"/>.</summary>
    Task<List<TaskItem>> GetOverdueAsync(DateOnly today, TaskScope scope);

    /// <summary>Tasks whose comments match any of <paramref name="terms"/>, together with which of them they matched.
    /// What counts as a term is the service's decision, not this repository's (docs/tasks.md).</summary>
    Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, IReadOnlyList<string> terms);

    /// <summary>Tasks changed since <paramref name="since"/>, given in UTC.</summary>
    Task<List<TaskItem>> GetUpdatedSinceAsync(DateTime since);

    /// <summary>Every task shared with the caller, whichever board it is placed on.</summary>
    Task<List<TaskItem>> GetSharedWithMeAsync();

    /// <summary>Clears the soft-delete record: restores a soft-deleted task to the board (US-070).</summary>
    Task RestoreAsync(Guid id);

    /// <summary>
    /// Adds a new task row; later changes are saved through UpdateAsync.
    /// </summary>
    Task AddAsync(TaskItem task);

    /// <summary>Saves the whole row, and — when <paramref name="expectedVersion"/> is given — only if the stored
    /// version still matches it (US-336, docs/tasks.md).</summary>
    Task UpdateAsync(TaskItem task, long? expectedVersion = null);
    /// <summary>
    /// Removes the given user as assignee of the task.
    /// </summary>
    Task ClearAssigneeAsync(Guid taskId, Guid userId);
    /// <summary>
    /// Marks the task deleted and keeps its row, so RestoreAsync can bring it back; DeleteAsync
    /// removes it for good.
    /// </summary>
    Task SoftDeleteAsync(Guid id);

    /// <summary>Ids of the tasks in the column that are done.</summary>
    Task<List<Guid>> GetCompletedIdsAsync(Guid columnId);

    /// <summary>Deletes the row and everything hanging off it, and returns the ids of the tasks affected by the
    /// deletion (docs/task-links.md).</summary>
    Task<List<Guid>> DeleteAsync(Guid id);

    /// <summary>
    /// Changes the task's column; PlaceAsync sets its position among that column's tasks.
    /// </summary>
    Task MoveToColumnAsync(Guid taskId, Guid columnId);

    /// <summary>Records when the task was completed, or clears it.</summary>
    Task SetCompletedAsync(Guid taskId, DateTime? completedAt);

    /// <summary>
    /// Positions the task before beforeTaskId; null puts it at the end, as ITaskService.PlaceAsync
    /// describes.
    /// </summary>
    Task PlaceAsync(Guid taskId, Guid? beforeTaskId);

    Task MoveToBoardAsync(Guid taskId, Guid? boardId);

    /// <summary>Adds a copy of the source task due on <paramref name="dueDate"/> — the next occurrence of a repeating
    /// task — and returns its id. The copy is its own task (see docs/tasks.md).</summary>
    Task<Guid> AddOccurrenceAsync(Guid sourceTaskId, DateOnly dueDate);

    /// <summary>Replaces the task's whole label set.</summary>
    Task SetLabelsAsync(Guid taskId, IEnumerable<Guid> labelIds);

    /// <summary>Replaces the task's field values; see docs/team-fields.md.</summary>
    Task SetFieldValuesAsync(Guid taskId, IReadOnlyDictionary<Guid, string?> values);
}
