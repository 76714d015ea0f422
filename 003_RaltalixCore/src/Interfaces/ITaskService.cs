/*
 * Caller-facing task operations: creating and editing, moving and placing between columns,
 * assigning, advancing, completing and reopening, archiving and restoring, and permanent deletion.
 * Completion is tied to position: CompleteAsync moves a task into the board's tail column and
 * ReopenAsync moves it back one, so the order of the columns decides what done means.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

public interface ITaskService
{
    Task<TaskItem> CreateAsync(NewTask input);

    Task UpdateAsync(Guid taskId, TaskChanges changes);

    /// <summary>
    /// viaDrag records whether the move came from dragging, and defaults to false.
    /// </summary>
    Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false);

    /// <summary>Places a task in a column relative to another task in it (null for the end of the column). See docs/kanban.md.</summary>
    Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId);

    Task AssignAsync(Guid taskId, Guid? userId);

    /// <summary>Moves the task one column to the next along its board, which is ordered left to right and ends
    /// at the board's "done" column.</summary>
    Task AdvanceAsync(Guid taskId);

    /// <summary>Moves a task to the start of the board's tail column (see docs/kanban.md) and records when and by whom
    /// it was completed.</summary>
    Task CompleteAsync(Guid taskId);

    /// <summary>Moves a task out of the tail column to the start of the column before it and forgets when it was
    /// completed.</summary>
    Task ReopenAsync(Guid taskId);

    /// <summary>Sets the date a completed task was completed on (see docs/tasks.md). The task has to be
    /// completed.</summary>
    Task SetCompletedOnAsync(Guid taskId, DateOnly date);

    /// <summary>Hides a task from the board without deleting it (TickTick-style). Its current column is remembered
    /// and restored by <see cref="RestoreAsync"/>.</summary>
    Task ArchiveAsync(Guid taskId);

    /// <summary>
    /// Counterpart of ArchiveAsync, bringing the task back to the column remembered when it was
    /// archived.
    /// </summary>
    Task RestoreAsync(Guid taskId);

    /// <summary>Archives every task in a column that is done. Returns how many were archived.</summary>
    Task<int> ArchiveCompletedAsync(Guid columnId);

    /// <summary>Deletes a task permanently (see docs/tasks.md, G-188).</summary>
    Task DeleteAsync(Guid taskId);
}
