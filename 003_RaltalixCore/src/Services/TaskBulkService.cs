/*
 * Applies one chosen action to a set of cards and reports, for each card, whether it succeeded.
 * ApplyAsync removes duplicate ids, checks the request, and then runs ApplyOneAsync once per card
 * inside its own try block. ApplyOneAsync sends each action to a different place: status, move,
 * archive, delete and assign calls go to ITaskService, parent and blocker calls go to
 * ITaskLinkService, and field edits go through UpdateAsync. UpdateAsync builds a TaskChanges from
 * the loaded card and passes on an edited copy of it. DuplicateAsync copies a card with its field
 * values, checklist, shares and assignee, then logs the copy, announces it and runs automations on
 * it.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

/// <summary>
/// Bulk edit applied to the cards selected on a board.
/// </summary>
public class TaskBulkService : ITaskBulkService
{
    private readonly ITaskRepository _tasks;
    private readonly ITaskService _taskService;
    private readonly ITaskLinkService _links;
    private readonly IChecklistRepository _checklist;
    private readonly IPeopleRepository _people;
    private readonly IShareRepository _shares;
    private readonly IActivityLogRepository _activityLog;
    private readonly IUnitOfWork _unitOfWork;
    private readonly INotifier _notifier;
    private readonly IChangeFeed _changeFeed;
    private readonly IWebhookOutbox _webhooks;
    private readonly AutomationRunner _automations;
    private readonly ICurrentUserContext _user;

    /// <summary>
    /// This limit counts ids after duplicates are removed. For example, 250 ids that contain 60
    /// repeats leave 190 distinct ids, which passes the check.
    /// </summary>
    public const int MaxTasks = 200;

    public TaskBulkService(
        ITaskRepository tasks,
        ITaskService taskService,
        ITaskLinkService links,
        IChecklistRepository checklist,
        IPeopleRepository people,
        IShareRepository shares,
        IActivityLogRepository activityLog,
        IUnitOfWork unitOfWork,
        INotifier notifier,
        IChangeFeed changeFeed,
        IWebhookOutbox webhooks,
        AutomationRunner automations,
        ICurrentUserContext user)
    {
        _tasks = tasks;
        _taskService = taskService;
        _links = links;
        _checklist = checklist;
        _people = people;
        _shares = shares;
        _activityLog = activityLog;
        _unitOfWork = unitOfWork;
        _notifier = notifier;
        _changeFeed = changeFeed;
        _webhooks = webhooks;
        _automations = automations;
        _user = user;
    }

    /// <summary>
    /// The whole body is passed to _unitOfWork.ExecuteAsync as one delegate. Any DomainException
    /// thrown inside reaches the caller, and ApplyAsync records it as that card's failure.
    /// </summary>
    public Task<TaskItem> DuplicateAsync(Guid taskId, Guid columnId) => _unitOfWork.ExecuteAsync(async () =>
    {
        var source = await _tasks.GetByIdAsync(taskId)
            ?? throw new DomainException(L.T("Tarefa não encontrada."));

        // The copy takes the source's content and recurrence but not its completion state or
        // assignee, and its column comes from the caller. LabelIds gets a new list, so the two
        // cards never share one list object.
        var copy = new TaskItem
        {
            Title = source.Title,
            BoardId = source.BoardId,
            ColumnId = columnId,
            ParentTaskId = source.ParentTaskId,
            StartDate = source.StartDate,
            DueDate = source.DueDate,
            Priority = source.Priority,
            Description = source.Description,
            LabelIds = source.LabelIds.ToList(),
            RecurrenceFrequency = source.RecurrenceFrequency,
            RecurrenceInterval = source.RecurrenceInterval,
            RecurrenceAnchor = source.RecurrenceAnchor,
        };
        // Every later step is keyed on copy.Id, so the copy is stored first.
        await _tasks.AddAsync(copy);

        if (source.FieldValues.Count > 0)
        {
            // The source's values are copied into a new dictionary rather than passed by
            // reference.
            await _tasks.SetFieldValuesAsync(
                copy.Id, new Dictionary<Guid, string>(source.FieldValues));
        }

        foreach (var item in await _checklist.GetByTaskAsync(source.Id))
        {
            // Only Text is set on each new item.
            await _checklist.AddAsync(new ChecklistItem { TaskId = copy.Id, Text = item.Text });
        }

        // The copy belongs to you, so carry over who you had shared the original
        // with. Board shares stay inferred from the copy's column, and the
        // assignee only if it can still see the card.
        if (copy.OwnerUserId == _user.UserId)
        {
            foreach (var p in await _people.GetTaskPeopleAsync(source.Id))
            {
                // Three kinds of people are skipped here: those who see the card through its
                // board, those with no access, and the current user. Edit access becomes an Edit
                // share, and any other access level becomes a Read share.
                if (p.ViaBoard || p.Access == AccessLevel.None || p.UserId == _user.UserId)
                    continue;
                await _shares.ShareAsync(
                    ShareResourceType.Task, copy.Id, p.UserId,
                    p.Access == AccessLevel.Edit
                        ? SharePermission.Edit
                        : SharePermission.View);
            }
        }
        // The people list is read after the shares above are added. That order lets an assignee
        // who was just given a share pass this check.
        if (source.AssignedToUserId is { } assignee &&
            (await _people.GetTaskPeopleAsync(copy.Id)).Any(p => p.UserId == assignee))
        {
            copy.AssignedToUserId = assignee;
            await _tasks.UpdateAsync(copy, null);
        }

        await _activityLog.AddAsync(new ActivityLogEntry
        {
            TaskId = copy.Id,
            EventType = "Created",
            Description = L.T("Criada como cópia de: {0}", source.Title),
        });
        // A subtask copy is also recorded on the parent's log and change feed.
        if (copy.ParentTaskId is { } parentId)
        {
            await _activityLog.AddAsync(new ActivityLogEntry
            {
                TaskId = parentId,
                EventType = "SubtaskAdded",
                Description = L.T("Subtarefa criada: {0}", copy.Title),
            });
            // The parent's subtask list and progress just changed.
            await _changeFeed.TaskChangedAsync(parentId);
        }
        // The notification and the webhook are only sent for cards that are on a board.
        if (copy.BoardId is not null)
        {
            await _notifier.TaskAsync(
                copy.Id, NotificationType.TaskCreated, new Localized("{{actor}} criou {{task}}"));
            await _webhooks.PublishAsync(copy.Id, WebhookEvent.TaskCreated);
        }
        await _changeFeed.TaskChangedAsync(copy.Id);

        // The copy was saved above on its own, so rules fire here explicitly,
        // the same way they do for one created through `ITaskService`.
        var saved = await _tasks.GetByIdAsync(copy.Id) ?? copy;
        // Rules run on the card as re-read from the store. If the lookup finds nothing, the
        // in-memory copy is used instead.
        await _automations.RunAsync(saved, AutomationTrigger.TaskCreated);

        // The card is read again after the rules run, so the result shows whatever they stored.
        return await _tasks.GetByIdAsync(copy.Id) ?? saved;
    });

    public async Task<BulkResult> ApplyAsync(BulkTaskRequest request)
    {
        // Duplicate ids are removed before the count checks, so a repeated id is handled only
        // once.
        var ids = request.TaskIds.Distinct().ToList();
        if (ids.Count == 0)
            throw new DomainException(L.T("Nenhuma tarefa selecionada."));
        if (ids.Count > MaxTasks)
            throw new DomainException(L.T("Selecione até {0} tarefas de uma vez.", MaxTasks));

        // The target of "Parent"/"Blocked by" can't be the very card it is
        // applied to, so the target is taken out of the batch. (Picking a card
        // that is itself selected is the easy mistake to make.)
        if (request.Action is BulkAction.SetParent or BulkAction.AddBlocker)
        {
            if (request.TargetTaskId is not { } target)
                throw new DomainException(L.T("Escolha a tarefa."));
            // This removal happens after the empty-selection check. If the only selected card was
            // the target, the loop runs zero times and the result has zero successes and no
            // failures.
            ids.Remove(target);
        }

        // Duplicate and Move need a column. ApplyOneAsync later relies on this check when it reads
        // ColumnId!.Value.
        if (request.Action is BulkAction.Duplicate or BulkAction.Move
            && request.ColumnId is null)
        {
            throw new DomainException(L.T("Escolha a coluna."));
        }

        var failures = new List<BulkFailure>();
        var created = new List<Guid>();
        var succeeded = 0;

        // Only DomainException and UnauthorizedAccessException are caught. Any other exception
        // ends the whole call, and changes already made to earlier cards stay in place.
        foreach (var id in ids)
        {
            // Own scope per card: one that fails (already gone, won't move) is
            // reported and the batch carries on.
            TaskItem? task = null;
            try
            {
                task = await _tasks.GetByIdAsync(id)
                    ?? throw new DomainException(L.T("Tarefa não encontrada."));
                // Only a Duplicate returns an id, so created ends up holding one new id for each
                // card that was successfully duplicated.
                if (await ApplyOneAsync(task, request) is { } copyId)
                    created.Add(copyId);
                succeeded++;
            }
            catch (Exception exception)
                when (exception is DomainException or UnauthorizedAccessException)
            {
                // The title stays empty when the card could not be loaded.
                failures.Add(new BulkFailure(id, task?.Title ?? string.Empty, exception.Message));
            }
        }

        return new BulkResult(succeeded, failures, created);
    }

    /// <returns>The id of a new card, only from <see cref="BulkAction.Duplicate"/>.</returns>
    private async Task<Guid?> ApplyOneAsync(TaskItem task, BulkTaskRequest request)
    {
        switch (request.Action)
        {
            case BulkAction.Duplicate:
                // Each duplicate goes into the request's column, and each one runs in its own
                // DuplicateAsync call.
                return (await DuplicateAsync(task.Id, request.ColumnId!.Value)).Id;

            case BulkAction.Complete:
                // Cards that are already complete are skipped, and Reopen likewise skips cards
                // that are already open, so each counts as a success without a second state
                // change.
                if (task.CompletedAt is null)
                    await _taskService.CompleteAsync(task.Id);
                break;

            case BulkAction.Reopen:
                if (task.CompletedAt is not null)
                    await _taskService.ReopenAsync(task.Id);
                break;

            case BulkAction.Move:
                // Cards that are already in the target column are not moved, but they still count
                // as succeeded.
                if (task.ColumnId != request.ColumnId)
                    await _taskService.MoveToColumnAsync(task.Id, request.ColumnId!.Value);
                break;

            case BulkAction.SetParent:
                await _links.SetParentAsync(task.Id, request.TargetTaskId!.Value);
                break;

            case BulkAction.AddBlocker:
                await _links.AddBlockerAsync(task.Id, request.TargetTaskId!.Value);
                break;

            case BulkAction.Archive:
                // Cards that already have a DeletedAt value are left as they are.
                if (task.DeletedAt is null)
                    await _taskService.ArchiveAsync(task.Id);
                break;

            case BulkAction.Delete:
                await _taskService.DeleteAsync(task.Id);
                break;

            case BulkAction.Assign:
                await _taskService.AssignAsync(task.Id, request.UserId);
                break;

            case BulkAction.SetDue:
                // Clearing the due date also clears the recurrence. Setting a date keeps whatever
                // recurrence the card already has.
                await UpdateAsync(task, change => change with
                {
                    DueDate = request.DueDate,
                    // Without a date there is nothing to repeat from.
                    Recurrence = request.DueDate is null ? null : change.Recurrence,
                });
                break;

            case BulkAction.SetPriority:
                await UpdateAsync(task, change => change with { Priority = request.Priority });
                break;

            case BulkAction.AddLabels:
                await UpdateAsync(task, change => change with
                {
                    LabelIds = change.LabelIds.Union(request.LabelIds ?? []).ToList(),
                });
                break;

            case BulkAction.RemoveLabels:
                await UpdateAsync(task, change => change with
                {
                    LabelIds = change.LabelIds.Except(request.LabelIds ?? []).ToList(),
                });
                break;

            case BulkAction.SetFields:
                // The request is merged into the card's current values. A blank value deletes that
                // field, any other value overwrites it, and fields the request doesn't mention
                // stay as they are. For example, card {X:"1",Y:"2"} with request {X:"",Z:"3"}
                // becomes {Y:"2",Z:"3"}.
                var values = new Dictionary<Guid, string>(task.FieldValues);
                foreach (var (fieldId, value) in request.FieldValues ?? new Dictionary<Guid, string?>())
                {
                    if (string.IsNullOrWhiteSpace(value))
                        values.Remove(fieldId);
                    else
                        values[fieldId] = value;
                }
                await UpdateAsync(task, change => change with { FieldValues = values });
                break;
        }

        return null;
    }

    private Task UpdateAsync(TaskItem task, Func<TaskChanges, TaskChanges> change)
    {
        // The snapshot starts from the card as loaded in ApplyAsync, including its Version, so any
        // field the delegate doesn't override is sent back unchanged. LabelIds is copied into a
        // new list here as well.
        var current = new TaskChanges(
            task.Title,
            task.DueDate,
            task.Priority,
            task.BoardId,
            task.LabelIds.ToList(),
            task.Version,
            task.Recurrence,
            task.Description,
            StartDate: task.StartDate);

        return _taskService.UpdateAsync(task.Id, change(current));
    }
}
