/*
 * Stand-in for the app's API server: board automations over the in-memory store, and the steps
 * they take on a task. A board's rules are listed and changed only by someone who may see the
 * board; when they run, they act on the task whoever made the change. A move by a rule follows the
 * columns as any move does (into a done column completes, out of one reopens) but sets off no
 * further rules. What each rule did is written to the task's history.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class AutomationRepository(Store store, ICurrentUserContext user, IClock clock) : IAutomationRepository
{
    public Task<List<BoardAutomation>> GetByBoardAsync(Guid boardId)
    {
        lock (store.Gate)
        {
            RequireBoard(boardId);
            return Task.FromResult(store.Automations.Where(a => a.BoardId == boardId).Select(Store.Copy).ToList());
        }
    }

    /// <summary>Fills in the new rule's id (the caller returns the same object).</summary>
    public Task AddAsync(BoardAutomation automation)
    {
        lock (store.Gate)
        {
            RequireBoard(automation.BoardId);
            automation.Id = Guid.NewGuid();
            store.Automations.Add(Store.Copy(automation));
        }
        return Task.CompletedTask;
    }

    public Task SetEnabledAsync(Guid automationId, bool enabled)
    {
        lock (store.Gate)
            Find(automationId).Enabled = enabled;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Guid automationId)
    {
        lock (store.Gate)
            store.Automations.Remove(Find(automationId));
        return Task.CompletedTask;
    }

    public Task<List<BoardAutomation>> GetEnabledAsync(Guid boardId, AutomationTrigger trigger)
    {
        lock (store.Gate)
            return Task.FromResult(store.Automations.Where(a => a.BoardId == boardId && a.Enabled && a.Trigger == trigger)
                .Select(Store.Copy).ToList());
    }

    public Task<BoardAutomation?> GetForRunAsync(Guid automationId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Automations.FirstOrDefault(a => a.Id == automationId) is { } found ? Store.Copy(found) : null);
    }

    /// <summary>To the end of the column, on the task's own board; false when it is not a column there.</summary>
    public Task<bool> MoveTaskAsync(Guid taskId, Guid columnId)
    {
        lock (store.Gate)
        {
            var task = Stored(taskId);
            if (store.Columns.FirstOrDefault(c => c.Id == columnId && c.BoardId == task.BoardId && c.ArchivedAt is null) is not { } column)
                return Task.FromResult(false);
            task.Position = store.EndOf(columnId);
            task.ColumnId = columnId;
            if (column.IsDone && task.CompletedAt is null)
                task.CompletedAt = clock.UtcNow;
            else if (!column.IsDone && task.CompletedAt is not null)
                task.CompletedAt = null;
            Touch(task);
            return Task.FromResult(true);
        }
    }

    public Task AddLabelAsync(Guid taskId, Guid labelId) => Change(taskId, t =>
    {
        if (store.Labels.Any(l => l.Id == labelId && l.BoardId == t.BoardId) && !t.LabelIds.Contains(labelId))
            t.LabelIds.Add(labelId);
    });

    public Task SetPriorityAsync(Guid taskId, TaskPriority priority) => Change(taskId, t => t.Priority = priority);

    /// <summary>Shares the task with the person, to edit, unless they are among its people already.</summary>
    public Task AddPersonAsync(Guid taskId, Guid userId) => Change(taskId, t =>
    {
        if (store.User(userId) is not null && store.TaskPeople(t).All(p => p.UserId != userId))
            store.Shares.Add(new Share(Guid.NewGuid(), ShareResourceType.Task, t.Id, userId, SharePermission.Edit, clock.UtcNow));
    });

    public Task SetDueAsync(Guid taskId, DateOnly dueDate) => Change(taskId, t => t.DueDate = dueDate);

    public Task ArchiveAsync(Guid taskId) => Change(taskId, t => t.DeletedAt ??= clock.UtcNow);

    public Task LogAsync(Guid taskId, string description)
    {
        lock (store.Gate)
            store.Activity.Add(new ActivityLogEntry
            {
                Id = Guid.NewGuid(), TaskId = taskId, OwnerUserId = Stored(taskId).OwnerUserId, EventType = "Automation",
                Description = description, CreatedAt = clock.UtcNow,
            });
        return Task.CompletedTask;
    }

    /// <summary>Open tasks past their due date on boards with an enabled due-date rule.</summary>
    public Task<List<ScheduledAutomationRun>> GetDuePassedAsync(DateOnly today)
    {
        lock (store.Gate)
            return Task.FromResult((
                from rule in store.Automations.Where(a => a.Enabled && a.Trigger == AutomationTrigger.DuePassed)
                from task in store.Tasks.Where(t => t.BoardId == rule.BoardId && t.DeletedAt is null && t.CompletedAt is null && t.DueDate < today)
                select Run(rule, task)).ToList());
    }

    /// <summary>Tasks that have sat unchanged in the rule's column for its number of days.</summary>
    public Task<List<ScheduledAutomationRun>> GetArchiveAfterDaysAsync(DateTime nowUtc)
    {
        lock (store.Gate)
            return Task.FromResult((
                from rule in store.Automations.Where(a => a.Enabled && a.Action == AutomationAction.ArchiveAfterDays && a.Value is not null)
                from task in store.Tasks.Where(t => t.ColumnId == rule.Anchor && t.DeletedAt is null
                    && t.UpdatedAt <= nowUtc.AddDays(-rule.Value!.Value))
                select Run(rule, task)).ToList());
    }

    /// <summary>Each rule runs once for a task.</summary>
    public Task<bool> TryMarkRunAsync(Guid automationId, Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.AutomationRuns.Add((automationId, taskId)));
    }

    private ScheduledAutomationRun Run(BoardAutomation rule, TaskItem task)
    {
        var owner = store.Boards.FirstOrDefault(b => b.Id == rule.BoardId)?.OwnerUserId ?? task.OwnerUserId;
        return new ScheduledAutomationRun(rule.Id, task.Id, owner, store.TenantOf(owner));
    }

    private void RequireBoard(Guid boardId)
    {
        if (store.Boards.FirstOrDefault(b => b.Id == boardId) is not { } board || !store.CanSee(user.UserId, board))
            throw new NotFoundException(L.T("Quadro não encontrado."));
    }

    private BoardAutomation Find(Guid automationId) =>
        store.Automations.FirstOrDefault(a => a.Id == automationId
            && store.Boards.FirstOrDefault(b => b.Id == a.BoardId) is { } board && store.CanSee(user.UserId, board))
        ?? throw new NotFoundException(L.T("Automação não encontrada."));

    private TaskItem Stored(Guid taskId) =>
        store.Tasks.FirstOrDefault(t => t.Id == taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));

    private void Touch(TaskItem task)
    {
        task.UpdatedAt = clock.UtcNow;
        task.Version++;
    }

    private Task Change(Guid taskId, Action<TaskItem> change)
    {
        lock (store.Gate)
        {
            var task = Stored(taskId);
            change(task);
            Touch(task);
        }
        return Task.CompletedTask;
    }
}
