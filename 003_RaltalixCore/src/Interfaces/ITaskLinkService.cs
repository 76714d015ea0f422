/*
 * Caller-facing task link operations: reading a task's blockers and subtasks, adding and removing
 * blockers, and putting a task under a parent or detaching it. Reads and changes are checked
 * against the active scope through the tasks themselves.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ITaskLinkService
{
    /// <summary>The task's blockers and subtasks (docs/task-links.md). Reached through the task, which the scope must
    /// still see, so nobody may read links off a task by naming it (G-180).</summary>
    Task<TaskLinks> GetAsync(Guid taskId);

    /// <summary>Blocks one task on another, in whatever scope is active. Rejected if either task is missing from it or
    /// may not be changed by the caller.</summary>
    Task AddBlockerAsync(Guid taskId, Guid blockerTaskId);

    /// <summary>Removes one dependency. Removing a dependency that does not exist is a silent no-op.</summary>
    Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId);

    /// <summary>Takes a task out from under whatever it was a subtask of. A no-op when it was not one.</summary>
    Task DetachFromParentAsync(Guid taskId);

    /// <summary>
    /// Makes taskId a subtask of parentTaskId.
    /// </summary>
    Task SetParentAsync(Guid taskId, Guid parentTaskId);
}
