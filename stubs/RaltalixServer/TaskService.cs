/*
 * Stand-in for the app's API server: the task changes Core has no service for, done the way
 * ITaskService describes them, over the same repositories Core's services use. Completion follows
 * the columns: moving into a done column completes a task and moving out reopens it; Complete puts
 * the task at the start of the board's last column and Reopen at the start of the column before
 * it. Completing a repeating task adds its next occurrence. Each change is written to the task's
 * history and announced to the change feed and the webhook outbox. The board's automations run on a
 * created, moved and completed task, and the person a task is given to is notified. Only someone
 * who may change a task changes it (Store.RequireChange).
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public sealed class TaskService(
    ITaskRepository tasks,
    IBoardColumnRepository columns,
    IUserRepository users,
    IActivityLogRepository activityLog,
    IChangeFeed changeFeed,
    IWebhookOutbox webhooks,
    INotifier notifier,
    AutomationRunner automations,
    Store store,
    ICurrentUserContext user,
    IClock clock) : ITaskService
{
    public async Task<TaskItem> CreateAsync(NewTask input)
    {
        var title = RequireTitle(input.Title);
        RequireDates(input.StartDate, input.DueDate);
        var column = await columns.GetByIdAsync(input.ColumnId) ?? throw new DomainException(L.T("Coluna não encontrada."));
        if (input.ParentTaskId is { } parentId)
            RequireChange(await tasks.GetByIdAsync(parentId) ?? throw new DomainException(L.T("Tarefa não encontrada.")));
        var task = new TaskItem
        {
            Title = title,
            BoardId = column.BoardId,
            ColumnId = column.Id,
            DueDate = input.DueDate,
            StartDate = input.StartDate,
            Priority = input.Priority ?? TaskPriority.Medium,
            Description = string.IsNullOrWhiteSpace(input.Description) ? null : input.Description,
            ParentTaskId = input.ParentTaskId,
            LabelIds = input.LabelIds?.Distinct().ToList() ?? [],
            CompletedAt = column.IsDone ? clock.UtcNow : null,
        };
        await tasks.AddAsync(task);
        await LogAsync(task.Id, "Created", L.T("Tarefa criada"));
        if (task.ParentTaskId is { } parent)
        {
            await LogAsync(parent, "SubtaskAdded", L.T("Subtarefa criada: {0}", task.Title));
            await changeFeed.TaskChangedAsync(parent);
        }
        if (task.BoardId is not null)
            await webhooks.PublishAsync(task.Id, WebhookEvent.TaskCreated);
        await changeFeed.TaskChangedAsync(task.Id);
        await automations.RunAsync((await tasks.GetByIdAsync(task.Id))!, AutomationTrigger.TaskCreated);
        return (await tasks.GetByIdAsync(task.Id))!;
    }

    /// <summary>Replaces what the edit form holds; a null field clears it (FieldValues null leaves values alone).</summary>
    public async Task UpdateAsync(Guid taskId, TaskChanges changes)
    {
        var task = await RequireAsync(taskId);
        var title = RequireTitle(changes.Title);
        RequireDates(changes.StartDate, changes.DueDate);
        var events = new List<WebhookEvent>();
        if (task.Title != title) events.Add(WebhookEvent.TaskRenamed);
        if (task.DueDate != changes.DueDate || task.StartDate != changes.StartDate) events.Add(WebhookEvent.DatesChanged);
        if (changes.Priority is { } priority && priority != task.Priority) events.Add(WebhookEvent.PriorityChanged);
        if (!task.LabelIds.ToHashSet().SetEquals(changes.LabelIds)) events.Add(WebhookEvent.LabelsChanged);
        if (changes.BoardId != task.BoardId && (await columns.GetByBoardAsync(changes.BoardId)).Count == 0)
            throw new DomainException(L.T("Quadro não encontrado."));

        task.Title = title;
        task.DueDate = changes.DueDate;
        task.StartDate = changes.StartDate;
        task.Priority = changes.Priority ?? task.Priority;
        task.Description = string.IsNullOrWhiteSpace(changes.Description) ? null : changes.Description;
        task.RecurrenceAnchor = changes.Recurrence is null ? null : task.RecurrenceAnchor ?? changes.DueDate;
        task.RecurrenceFrequency = changes.Recurrence?.Frequency;
        task.RecurrenceInterval = changes.Recurrence?.Interval ?? 1;
        await tasks.UpdateAsync(task, changes.ExpectedVersion);

        if (changes.BoardId != task.BoardId)
            await tasks.MoveToBoardAsync(taskId, changes.BoardId);
        await tasks.SetLabelsAsync(taskId, changes.LabelIds);
        if (changes.FieldValues is not null)
        {
            await tasks.SetFieldValuesAsync(taskId, changes.FieldValues.ToDictionary(v => v.Key, v => (string?)v.Value));
            events.Add(WebhookEvent.FieldValuesChanged);
        }
        await LogAsync(taskId, "Edited", L.T("Tarefa editada"));
        foreach (var ev in events)
            await webhooks.PublishAsync(taskId, ev);
        await changeFeed.TaskChangedAsync(taskId);
    }

    /// <summary>Only someone who can see the task may be given it; null takes it from whoever has it.</summary>
    public async Task AssignAsync(Guid taskId, Guid? userId)
    {
        var task = await RequireAsync(taskId);
        string? name = null;
        if (userId is { } id)
        {
            lock (store.Gate)
                if (!store.CanSee(id, store.Tasks.First(t => t.Id == taskId)))
                    throw new DomainException(L.T("Pessoa não encontrada."));
            name = (await users.GetByIdAsync(id))?.Name ?? throw new DomainException(L.T("Pessoa não encontrada."));
        }
        task.AssignedToUserId = userId;
        await tasks.UpdateAsync(task);
        await LogAsync(taskId, "Assigned", name is null ? L.T("Responsável removido") : L.T("Atribuída a {0}", name));
        await webhooks.PublishAsync(taskId, WebhookEvent.AssigneeChanged);
        if (userId is { } assignee)
            await notifier.TaskToAsync(taskId, [assignee], NotificationType.Assigned, new Localized("{{actor}} atribuiu {{task}} a você"));
        await changeFeed.TaskChangedAsync(taskId);
    }

    public async Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false)
    {
        var task = await RequireAsync(taskId);
        var column = await columns.GetByIdAsync(columnId) ?? throw new DomainException(L.T("Coluna não encontrada."));
        if (task.ColumnId == column.Id)
            return;
        await tasks.MoveToColumnAsync(taskId, column.Id);
        await AfterMoveAsync(task, column);
    }

    public async Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId)
    {
        var task = await RequireAsync(taskId);
        var column = await columns.GetByIdAsync(columnId) ?? throw new DomainException(L.T("Coluna não encontrada."));
        if (task.ColumnId != column.Id)
        {
            await tasks.MoveToColumnAsync(taskId, column.Id);
            await tasks.PlaceAsync(taskId, beforeTaskId);
            await AfterMoveAsync(task, column);
            return;
        }
        await tasks.PlaceAsync(taskId, beforeTaskId);
        await changeFeed.TaskChangedAsync(taskId);
    }

    /// <summary>To the next column along the board; a task already in the last column stays.</summary>
    public async Task AdvanceAsync(Guid taskId)
    {
        var task = await RequireAsync(taskId);
        var board = await columns.GetByTaskAsync(taskId);
        var next = board.SkipWhile(c => c.Id != task.ColumnId).Skip(1).FirstOrDefault();
        if (next is not null)
            await MoveToColumnAsync(taskId, next.Id);
    }

    public async Task CompleteAsync(Guid taskId)
    {
        var task = await RequireAsync(taskId);
        var tail = (await columns.GetByTaskAsync(taskId)).Last();
        if (task.ColumnId == tail.Id && task.CompletedAt is not null)
            return;
        await tasks.MoveToColumnAsync(taskId, tail.Id);
        await tasks.PlaceAsync(taskId, FirstIn(tail.Id, taskId));
        await CompletedAsync(task);
        await changeFeed.TaskChangedAsync(taskId);
    }

    public async Task ReopenAsync(Guid taskId)
    {
        var task = await RequireAsync(taskId);
        var board = await columns.GetByTaskAsync(taskId);
        var tailIndex = board.Count - 1;
        if (task.ColumnId == board[tailIndex].Id && tailIndex > 0)
        {
            await tasks.MoveToColumnAsync(taskId, board[tailIndex - 1].Id);
            await tasks.PlaceAsync(taskId, FirstIn(board[tailIndex - 1].Id, taskId));
        }
        await ReopenedAsync(taskId);
        await changeFeed.TaskChangedAsync(taskId);
    }

    public async Task SetCompletedOnAsync(Guid taskId, DateOnly date)
    {
        var task = await RequireAsync(taskId);
        if (task.CompletedAt is not { } completedAt)
            throw new DomainException(L.T("A tarefa não está concluída."));
        await tasks.SetCompletedAsync(taskId, date.ToDateTime(TimeOnly.FromDateTime(completedAt), DateTimeKind.Utc));
        await LogAsync(taskId, "CompletedOnChanged", L.T("Concluída em {0}", L.ShortDate(date)));
        await changeFeed.TaskChangedAsync(taskId);
    }

    public async Task ArchiveAsync(Guid taskId)
    {
        await RequireAsync(taskId);
        await tasks.SoftDeleteAsync(taskId);
        await LogAsync(taskId, "Archived", L.T("Arquivada"));
        await webhooks.PublishAsync(taskId, WebhookEvent.TaskArchived);
        await changeFeed.TaskChangedAsync(taskId);
    }

    /// <summary>Back in the column it was archived from, or the board's first column if that one is gone.</summary>
    public async Task RestoreAsync(Guid taskId)
    {
        var task = await RequireAsync(taskId);
        await tasks.RestoreAsync(taskId);
        var board = await columns.GetByTaskAsync(taskId);
        if (board.Count > 0 && board.All(c => c.Id != task.ColumnId))
            await tasks.MoveToColumnAsync(taskId, board[0].Id);
        await LogAsync(taskId, "Restored", L.T("Restaurada"));
        await webhooks.PublishAsync(taskId, WebhookEvent.TaskRestored);
        await changeFeed.TaskChangedAsync(taskId);
    }

    public async Task<int> ArchiveCompletedAsync(Guid columnId)
    {
        if (await columns.GetByIdAsync(columnId) is null)
            throw new DomainException(L.T("Coluna não encontrada."));
        var ids = await tasks.GetCompletedIdsAsync(columnId);
        foreach (var id in ids)
            await ArchiveAsync(id);
        return ids.Count;
    }

    public async Task DeleteAsync(Guid taskId)
    {
        await RequireAsync(taskId);
        await webhooks.PublishAsync(taskId, WebhookEvent.TaskDeleted);
        foreach (var id in await tasks.DeleteAsync(taskId))
            await changeFeed.TaskChangedAsync(id);
    }

    /// <summary>What a move into another column means: entering a done column completes, leaving one reopens.</summary>
    private async Task AfterMoveAsync(TaskItem task, BoardColumn column)
    {
        await LogAsync(task.Id, "Moved", L.T("Movida para {0}", column.Name));
        await webhooks.PublishAsync(task.Id, WebhookEvent.TaskMoved, column.Name);
        if (column.IsDone && task.CompletedAt is null)
            await CompletedAsync(task);
        else if (!column.IsDone && task.CompletedAt is not null)
            await ReopenedAsync(task.Id);
        await automations.RunAsync((await tasks.GetByIdAsync(task.Id))!, AutomationTrigger.MovedToColumn);
        await changeFeed.TaskChangedAsync(task.Id);
    }

    private async Task CompletedAsync(TaskItem task)
    {
        await tasks.SetCompletedAsync(task.Id, clock.UtcNow);
        await LogAsync(task.Id, "Completed", L.T("Concluída"));
        await webhooks.PublishAsync(task.Id, WebhookEvent.TaskCompleted);
        if (task.Recurrence is { } recurrence)
        {
            var next = NextDue(task.DueDate ?? clock.Today, recurrence);
            await changeFeed.TaskChangedAsync(await tasks.AddOccurrenceAsync(task.Id, next));
        }
        await automations.RunAsync((await tasks.GetByIdAsync(task.Id))!, AutomationTrigger.Completed);
    }

    private async Task ReopenedAsync(Guid taskId)
    {
        await tasks.SetCompletedAsync(taskId, null);
        await LogAsync(taskId, "Reopened", L.T("Reaberta"));
        await webhooks.PublishAsync(taskId, WebhookEvent.TaskReopened);
    }

    private static DateOnly NextDue(DateOnly due, TaskRecurrence recurrence)
    {
        var interval = Math.Max(1, recurrence.Interval);
        switch (recurrence.Frequency)
        {
            case RecurrenceFrequency.Weekdays:
                do due = due.AddDays(1); while (due.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday);
                return due;
            case RecurrenceFrequency.Weekly: return due.AddDays(7 * interval);
            case RecurrenceFrequency.Monthly: return due.AddMonths(interval);
            case RecurrenceFrequency.Yearly: return due.AddYears(interval);
            default: return due.AddDays(interval);
        }
    }

    private Guid? FirstIn(Guid columnId, Guid except)
    {
        lock (store.Gate)
            return store.Tasks.Where(t => t.ColumnId == columnId && t.Id != except).OrderBy(t => t.Position)
                .Select(t => (Guid?)t.Id).FirstOrDefault();
    }

    /// <summary>The task, when the person may change it.</summary>
    private async Task<TaskItem> RequireAsync(Guid taskId) =>
        RequireChange(await tasks.GetByIdAsync(taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada.")));

    private TaskItem RequireChange(TaskItem task)
    {
        lock (store.Gate)
            store.RequireChange(user.UserId, task);
        return task;
    }

    private static string RequireTitle(string? title) =>
        string.IsNullOrWhiteSpace(title) ? throw new DomainException(L.T("A tarefa precisa de título.")) : title.Trim();

    private static void RequireDates(DateOnly? start, DateOnly? due)
    {
        if (start > due)
            throw new DomainException(L.T("O início não pode ser depois do prazo."));
    }

    private Task LogAsync(Guid taskId, string eventType, string description) =>
        activityLog.AddAsync(new ActivityLogEntry { TaskId = taskId, EventType = eventType, Description = description });
}
