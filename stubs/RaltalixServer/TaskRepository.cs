/*
 * Stand-in for the app's API server: tasks over the in-memory store. Reads give only what the
 * person of the request may see, as populated copies. Archived tasks are the soft-deleted ones
 * (DeletedAt set). Every write bumps the task's version and UpdatedAt, and UpdateAsync refuses a
 * stale expected version with ConflictException. Labels and field values are kept on the stored
 * task and changed only through their own setters.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public sealed class TaskRepository(Store store, ICurrentUserContext user, IClock clock) : ITaskRepository
{
    public Task<TaskItem?> GetByIdAsync(Guid id)
    {
        lock (store.Gate)
            return Task.FromResult(Visible(id) is { } task ? store.Populate(task) : null);
    }

    public Task<List<TaskItem>> GetAllAsync(bool includeDeleted = false)
    {
        lock (store.Gate)
            return Task.FromResult(Read(store.Tasks.Where(t => store.CanSee(user.UserId, t) && (includeDeleted || t.DeletedAt is null))));
    }

    public Task<List<TaskItem>> GetByScopeAsync(TaskScope scope, bool includeDeleted = false)
    {
        lock (store.Gate)
            return Task.FromResult(Read(InScope(scope).Where(t => includeDeleted || t.DeletedAt is null)));
    }

    public Task<List<TaskItem>> GetDueOnAsync(DateOnly date, TaskScope scope)
    {
        lock (store.Gate)
            return Task.FromResult(Read(InScope(scope).Where(t => t.DeletedAt is null && t.DueDate == date)));
    }

    public Task<List<TaskItem>> GetOverdueAsync(DateOnly today, TaskScope scope)
    {
        lock (store.Gate)
            return Task.FromResult(Read(InScope(scope).Where(t => t.DeletedAt is null && t.CompletedAt is null && t.DueDate < today)));
    }

    /// <summary>Each term maps to the tasks in scope with a comment containing it; terms nothing matched are left out.</summary>
    public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, IReadOnlyList<string> terms)
    {
        lock (store.Gate)
        {
            var ids = InScope(scope).Where(t => t.DeletedAt is null).Select(t => t.Id).ToHashSet();
            var comments = store.Comments
                .Where(c => ids.Contains(c.TaskId) && c.DeletedAt is null && c.Body is not null)
                .Select(c => (c.TaskId, Text: TaskSearch.Normalize(c.Body!))).ToList();
            var hits = new Dictionary<string, HashSet<Guid>>();
            foreach (var term in terms)
                if (comments.Where(c => c.Text.Contains(term)).Select(c => c.TaskId).ToHashSet() is { Count: > 0 } found)
                    hits[term] = found;
            return Task.FromResult(hits);
        }
    }

    public Task<List<TaskItem>> GetUpdatedSinceAsync(DateTime since)
    {
        lock (store.Gate)
            return Task.FromResult(Read(store.Tasks.Where(t => store.CanSee(user.UserId, t) && t.UpdatedAt > since)));
    }

    public Task<List<TaskItem>> GetSharedWithMeAsync()
    {
        lock (store.Gate)
            return Task.FromResult(Read(store.Tasks.Where(t => t.DeletedAt is null
                && store.SharedWith(user.UserId, ShareResourceType.Task, t.Id) is not null)));
    }

    public Task RestoreAsync(Guid id) => Change(id, t => t.DeletedAt = null);

    /// <summary>Fills in the new task (the caller keeps using its id) and puts it at the end of its column, on a board the person may change.</summary>
    public Task AddAsync(TaskItem task)
    {
        lock (store.Gate)
        {
            if (task.Id == Guid.Empty) task.Id = Guid.NewGuid();
            if (task.OwnerUserId == Guid.Empty) task.OwnerUserId = user.UserId;
            store.RequireChange(user.UserId, task);
            task.CreatedAt = task.UpdatedAt = clock.UtcNow;
            task.Version = 1;
            task.Position = store.EndOf(task.ColumnId);
            store.Tasks.Add(Store.Copy(task));
        }
        return Task.CompletedTask;
    }

    public Task UpdateAsync(TaskItem task, long? expectedVersion = null)
    {
        lock (store.Gate)
        {
            var stored = Visible(task.Id) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
            if (expectedVersion is { } expected && stored.Version != expected)
                throw new ConflictException(L.T("Outra pessoa alterou isto enquanto você editava."));
            stored.BoardId = task.BoardId;
            stored.ColumnId = task.ColumnId;
            stored.AssignedToUserId = task.AssignedToUserId;
            stored.Title = task.Title;
            stored.Description = task.Description;
            stored.DueDate = task.DueDate;
            stored.StartDate = task.StartDate;
            stored.ParentTaskId = task.ParentTaskId;
            stored.Priority = task.Priority;
            stored.CompletedAt = task.CompletedAt;
            stored.Position = task.Position;
            stored.DeletedAt = task.DeletedAt;
            stored.RecurrenceFrequency = task.RecurrenceFrequency;
            stored.RecurrenceInterval = task.RecurrenceInterval;
            stored.RecurrenceAnchor = task.RecurrenceAnchor;
            Touch(stored);
        }
        return Task.CompletedTask;
    }

    public Task ClearAssigneeAsync(Guid taskId, Guid userId) =>
        Change(taskId, t => { if (t.AssignedToUserId == userId) t.AssignedToUserId = null; });

    public Task SoftDeleteAsync(Guid id) => Change(id, t => t.DeletedAt = clock.UtcNow);

    public Task<List<Guid>> GetCompletedIdsAsync(Guid columnId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Tasks
                .Where(t => t.ColumnId == columnId && t.DeletedAt is null && t.CompletedAt is not null && store.CanSee(user.UserId, t))
                .Select(t => t.Id).ToList());
    }

    /// <summary>Removes the task with its checklist, comments, history, links, shares and files; its subtasks lose their parent.</summary>
    public Task<List<Guid>> DeleteAsync(Guid id)
    {
        lock (store.Gate)
        {
            var task = Visible(id) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
            var affected = new List<Guid> { id };
            foreach (var child in store.Tasks.Where(t => t.ParentTaskId == id))
            {
                child.ParentTaskId = null;
                Touch(child);
                affected.Add(child.Id);
            }
            store.ChecklistItems.RemoveAll(i => i.TaskId == id);
            store.Comments.RemoveAll(c => c.TaskId == id);
            store.Activity.RemoveAll(e => e.TaskId == id);
            store.ForgetTasks(new HashSet<Guid> { id });
            store.Tasks.Remove(task);
            return Task.FromResult(affected);
        }
    }

    public Task MoveToColumnAsync(Guid taskId, Guid columnId) => Change(taskId, t =>
    {
        var column = store.Columns.FirstOrDefault(c => c.Id == columnId) ?? throw new NotFoundException(L.T("Coluna não encontrada."));
        t.Position = store.EndOf(columnId);
        t.ColumnId = columnId;
        t.BoardId = column.BoardId;
    });

    public Task SetCompletedAsync(Guid taskId, DateTime? completedAt) => Change(taskId, t => t.CompletedAt = completedAt);

    /// <summary>Numbers the column's tasks again with this one before <paramref name="beforeTaskId"/>, or last.</summary>
    public Task PlaceAsync(Guid taskId, Guid? beforeTaskId) => Change(taskId, t =>
    {
        var others = store.Tasks.Where(o => o.ColumnId == t.ColumnId && o.Id != t.Id).OrderBy(o => o.Position).ToList();
        var index = others.FindIndex(o => o.Id == beforeTaskId);
        others.Insert(index < 0 ? others.Count : index, t);
        for (var i = 0; i < others.Count; i++)
            others[i].Position = i;
    });

    /// <summary>The task goes to the end of the other board's first column.</summary>
    public Task MoveToBoardAsync(Guid taskId, Guid? boardId) => Change(taskId, t =>
    {
        var column = store.ColumnsOf(boardId, t.OwnerUserId).FirstOrDefault() ?? throw new NotFoundException(L.T("Quadro não encontrado."));
        t.Position = store.EndOf(column.Id);
        t.ColumnId = column.Id;
        t.BoardId = boardId;
    });

    /// <summary>The next occurrence starts open in the first column of the source's board.</summary>
    public Task<Guid> AddOccurrenceAsync(Guid sourceTaskId, DateOnly dueDate)
    {
        lock (store.Gate)
        {
            var source = Visible(sourceTaskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
            var copy = Store.Copy(source);
            copy.Id = Guid.NewGuid();
            copy.ColumnId = store.ColumnsOf(source.BoardId, source.OwnerUserId).FirstOrDefault()?.Id ?? source.ColumnId;
            copy.DueDate = dueDate;
            copy.CompletedAt = null;
            copy.DeletedAt = null;
            copy.Position = store.EndOf(copy.ColumnId);
            copy.CreatedAt = copy.UpdatedAt = clock.UtcNow;
            copy.Version = 1;
            store.Tasks.Add(copy);
            return Task.FromResult(copy.Id);
        }
    }

    public Task SetLabelsAsync(Guid taskId, IEnumerable<Guid> labelIds) =>
        Change(taskId, t => t.LabelIds = labelIds.Distinct().ToList());

    public Task SetFieldValuesAsync(Guid taskId, IReadOnlyDictionary<Guid, string?> values) =>
        Change(taskId, t => t.FieldValues = values.Where(v => !string.IsNullOrEmpty(v.Value)).ToDictionary(v => v.Key, v => v.Value));

    private TaskItem? Visible(Guid id) => store.Tasks.FirstOrDefault(t => t.Id == id && store.CanSee(user.UserId, t));

    /// <summary>The tasks of a scope: one board's (null for the personal one), or every board not in the trash.</summary>
    private IEnumerable<TaskItem> InScope(TaskScope scope) =>
        store.Tasks.Where(t => store.CanSee(user.UserId, t) && (scope.AllBoards
            ? t.BoardId is not { } boardId || store.Boards.Any(b => b.Id == boardId && b.DeletedAt is null)
            : t.BoardId == scope.BoardId));

    private List<TaskItem> Read(IEnumerable<TaskItem> tasks) => tasks.OrderBy(t => t.Position).Select(store.Populate).ToList();

    private void Touch(TaskItem task)
    {
        task.UpdatedAt = clock.UtcNow;
        task.Version++;
    }

    private Task Change(Guid id, Action<TaskItem> change)
    {
        lock (store.Gate)
        {
            var task = Visible(id) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
            change(task);
            Touch(task);
        }
        return Task.CompletedTask;
    }
}
