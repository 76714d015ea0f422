/*
 * Stand-in for the app's API server: the links between tasks over the in-memory store. A parent
 * is the task's ParentTaskId; a dependency is kept as "TaskId waits for BlockedByTaskId". What it
 * reads back is limited to the tasks the person may see, each summed up with its column.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class TaskLinkRepository(Store store, ICurrentUserContext user, IClock clock) : ITaskLinkRepository
{
    public Task<TaskLinks> GetAsync(Guid taskId)
    {
        lock (store.Gate)
        {
            var task = Find(taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
            List<LinkedTask> Linked(IEnumerable<Guid> ids) =>
                ids.Select(Find).OfType<TaskItem>().OrderBy(t => t.Position).Select(Summary).ToList();
            return Task.FromResult(new TaskLinks(
                task.ParentTaskId is { } parentId && Find(parentId) is { } parent ? Summary(parent) : null,
                Linked(store.Tasks.Where(t => t.ParentTaskId == taskId).Select(t => t.Id)),
                Linked(store.Dependencies.Where(d => d.TaskId == taskId).Select(d => d.BlockedByTaskId)),
                Linked(store.Dependencies.Where(d => d.BlockedByTaskId == taskId).Select(d => d.TaskId))));
        }
    }

    /// <summary>Everything the task waits for, directly or through its blockers.</summary>
    public Task<HashSet<Guid>> GetAllBlockersAsync(Guid taskId)
    {
        lock (store.Gate)
        {
            var found = new HashSet<Guid>();
            var next = new Queue<Guid>([taskId]);
            while (next.TryDequeue(out var id))
                foreach (var blocker in store.Dependencies.Where(d => d.TaskId == id).Select(d => d.BlockedByTaskId))
                    if (found.Add(blocker))
                        next.Enqueue(blocker);
            return Task.FromResult(found);
        }
    }

    public Task AddDependencyAsync(Guid taskId, Guid blockedByTaskId)
    {
        lock (store.Gate)
        {
            var dependency = new Dependency(taskId, blockedByTaskId);
            if (!store.Dependencies.Contains(dependency))
                store.Dependencies.Add(dependency);
            Touch(taskId);
        }
        return Task.CompletedTask;
    }

    public Task RemoveDependencyAsync(Guid taskId, Guid blockedByTaskId)
    {
        lock (store.Gate)
            if (store.Dependencies.Remove(new Dependency(taskId, blockedByTaskId)))
                Touch(taskId);
        return Task.CompletedTask;
    }

    public Task DetachFromParentAsync(Guid taskId) => SetParent(taskId, null);

    public Task SetParentAsync(Guid taskId, Guid parentTaskId) => SetParent(taskId, parentTaskId);

    public Task<bool> HasSubtasksAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Tasks.Any(t => t.ParentTaskId == taskId && t.DeletedAt is null));
    }

    private Task SetParent(Guid taskId, Guid? parentTaskId)
    {
        lock (store.Gate)
        {
            (Find(taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."))).ParentTaskId = parentTaskId;
            Touch(taskId);
        }
        return Task.CompletedTask;
    }

    private TaskItem? Find(Guid id) => store.Tasks.FirstOrDefault(t => t.Id == id && store.CanSee(user.UserId, t));

    private LinkedTask Summary(TaskItem task)
    {
        var column = store.Columns.FirstOrDefault(c => c.Id == task.ColumnId);
        return new LinkedTask(task.Id, task.Title, column?.Name ?? string.Empty, column?.Color ?? string.Empty,
            task.CompletedAt is not null, task.DueDate, task.DeletedAt is not null);
    }

    private void Touch(Guid taskId)
    {
        if (store.Tasks.FirstOrDefault(t => t.Id == taskId) is { } task)
        {
            task.UpdatedAt = clock.UtcNow;
            task.Version++;
        }
    }
}
