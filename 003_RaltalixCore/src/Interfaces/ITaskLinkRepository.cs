/*
 * Storage for links between tasks: blocking dependencies and parent-subtask ties.
 * GetAllBlockersAsync answers with a set of blocker ids, and HasSubtasksAsync answers whether a
 * task has children.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ITaskLinkRepository
{
    Task<TaskLinks> GetAsync(Guid taskId);

    Task<HashSet<Guid>> GetAllBlockersAsync(Guid taskId);

    Task AddDependencyAsync(Guid taskId, Guid blockedByTaskId);
    Task RemoveDependencyAsync(Guid taskId, Guid blockedByTaskId);

    Task DetachFromParentAsync(Guid taskId);
    Task SetParentAsync(Guid taskId, Guid parentTaskId);
    Task<bool> HasSubtasksAsync(Guid taskId);
}
