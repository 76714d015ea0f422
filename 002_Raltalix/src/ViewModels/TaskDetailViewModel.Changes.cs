/*
 * The task sheet's changes, each sent at once over ITaskService, IChecklistService,
 * ITaskLinkService and ICommentService: the title, description, priority, dates, repetition,
 * labels and custom fields (one TaskChanges holding the task's other values as they are), the
 * column and board, completion, snoozing, archiving and deleting, the checklist, the links between
 * tasks, and the comment row's actions (answer, edit, pin, history, react). After a change of the
 * task the sheet reads it again; a refused change shows its reason in Error and puts the editors
 * back. An editor changed by the person runs its command; one copied from the card does not.
 */
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class TaskDetailViewModel : SheetViewModel
{
    partial void OnSelectedColumnChanged(BoardColumn? value)
    {
        if (_syncing || value is null || value.Id == Card.Task.ColumnId) return;
        MoveToColumnCommand.Execute(value);
    }

    partial void OnCompletedDateChanged(DateTime? value)
    {
        if (_syncing || value is null) return;
        var day = DateOnly.FromDateTime(value.Value);
        if (day != Card.CompletedOn) SetCompletedOnCommand.Execute(day);
    }

    partial void OnDueDateChanged(DateTime? value)
    {
        if (_syncing) return;
        if ((value is { } due ? DateOnly.FromDateTime(due) : (DateOnly?)null) != Card.Task.DueDate)
            SaveDatesCommand.Execute(null);
    }

    partial void OnStartDateChanged(DateTime? value)
    {
        if (_syncing) return;
        if ((value is { } start ? DateOnly.FromDateTime(start) : (DateOnly?)null) != Card.Task.StartDate)
            SaveDatesCommand.Execute(null);
    }

    partial void OnSelectedRepeatChanged(RepeatOption? value)
    {
        if (!_syncing) SaveRepeatCommand.Execute(null);
    }

    partial void OnRepeatIntervalChanged(decimal? value)
    {
        if (!_syncing) SaveRepeatCommand.Execute(null);
    }

    partial void OnDescriptionDraftChanged(string value)
    {
        if (IsEditingDescription) _cache?.SaveDraft("description", Card.Task.Id, value);
    }

    partial void OnSelectedAssigneeChanged(AssigneeOption? value)
    {
        if (_syncing || value is null || value.UserId == Card.Task.AssignedToUserId) return;
        AssignCommand.Execute(value);
    }

    partial void OnSelectedMoveBoardChanged(BoardOption? value) => _ = LoadMoveColumnsAsync(value);

    partial void OnSelectedParentChanged(TaskCardViewModel? value)
    {
        if (value is not null) SetParentCommand.Execute(null);
    }

    partial void OnSelectedBlockerChanged(TaskCardViewModel? value)
    {
        if (value is not null) AddBlockerCommand.Execute(null);
    }

    partial void OnNewCommentChanged(string value)
    {
        _cache?.SaveDraft("comment", Card.Task.Id, value);
        if (!string.IsNullOrWhiteSpace(value)) TellTyping();
    }

    partial void OnShowHistoryChanged(bool value) => RebuildFeed();

    /// <summary>The task's values as they are, for a TaskChanges that changes one or two of them.</summary>
    private static TaskChanges Unchanged(TaskItem task) => new(
        task.Title, task.DueDate, task.Priority, task.BoardId, task.LabelIds, task.Version,
        task.Recurrence, task.Description, null, task.StartDate);

    /// <summary>Sends one change, then reads the task and its history again; a refusal is shown and the editors go back.</summary>
    private async Task ChangeAsync(Func<Task> change)
    {
        Error = null;
        try
        {
            await change();
            await RefreshCardAsync();
            await LoadHistoryAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
            SyncFields();
        }
    }

    private Task UpdateAsync(Func<TaskChanges, TaskChanges> change) =>
        ChangeAsync(() => _tasks.UpdateAsync(Card.Task.Id, change(Unchanged(Card.Task))));

    // ── Title, description, priority, dates, repetition, labels, fields ──

    [RelayCommand]
    private Task CommitTitleAsync()
    {
        var title = WorkingTitle.Trim();
        if (title.Length == 0 || title == Card.Title)
        {
            WorkingTitle = Card.Title;
            return Task.CompletedTask;
        }
        return UpdateAsync(c => c with { Title = title });
    }

    [RelayCommand]
    private void RevertTitle() => WorkingTitle = Card.Title;

    [RelayCommand]
    private void EditDescription()
    {
        DescriptionDraft = DescriptionText;
        IsEditingDescription = true;
    }

    [RelayCommand]
    private void CancelDescription()
    {
        IsEditingDescription = false;
        _cache?.SaveDraft("description", Card.Task.Id, string.Empty);
    }

    [RelayCommand]
    private async Task SaveDescriptionAsync()
    {
        var description = DescriptionDraft;
        IsEditingDescription = false;
        _cache?.SaveDraft("description", Card.Task.Id, string.Empty);
        await UpdateAsync(c => c with { Description = description });
    }

    [RelayCommand]
    private Task SetPriorityAsync(TaskPriority priority) => priority == Card.Task.Priority
        ? Task.CompletedTask
        : UpdateAsync(c => c with { Priority = priority });

    /// <summary>Sends the start and due dates of the editors together.</summary>
    [RelayCommand]
    private Task SaveDatesAsync() => UpdateAsync(c => c with
    {
        DueDate = DueDate is { } due ? DateOnly.FromDateTime(due) : null,
        StartDate = StartDate is { } start ? DateOnly.FromDateTime(start) : null,
    });

    [RelayCommand]
    private void ClearDue() => DueDate = null;

    [RelayCommand]
    private void ClearStart() => StartDate = null;

    /// <summary>The repetition picked, every RepeatInterval (at least 1) days, weeks, months or years.</summary>
    [RelayCommand]
    private Task SaveRepeatAsync()
    {
        var interval = RepeatInterval is { } every && every >= 1 ? (int)every : 1;
        TaskRecurrence? recurrence = SelectedRepeat?.Frequency is { } frequency ? new TaskRecurrence(frequency, interval) : null;
        return recurrence == Card.Task.Recurrence
            ? Task.CompletedTask
            : UpdateAsync(c => c with { Recurrence = recurrence });
    }

    /// <summary>The label's box was just ticked or cleared: the task's labels follow it.</summary>
    [RelayCommand]
    private Task ToggleLabelAsync(LabelToggle toggle)
    {
        var labels = Card.Task.LabelIds.Where(id => id != toggle.Label.Id).ToList();
        if (toggle.IsSelected) labels.Add(toggle.Label.Id);
        return UpdateAsync(c => c with { LabelIds = labels });
    }

    [RelayCommand]
    private void EditFields()
    {
        ShowFieldEditors();
        IsEditingFields = true;
    }

    [RelayCommand]
    private void CancelFields() => IsEditingFields = false;

    /// <summary>Every field's value as typed; an empty one clears it, and a number field holding no number is refused.</summary>
    [RelayCommand]
    private async Task SaveFieldValuesAsync()
    {
        var values = new Dictionary<Guid, string>();
        foreach (var editor in FieldEditors)
        {
            if (!editor.TryKept(out var kept))
            {
                Error = L.T("{0} precisa ser um número.", editor.Field.Name);
                return;
            }
            values[editor.Field.Id] = kept;
        }
        await UpdateAsync(c => c with { FieldValues = values });
        if (Error is null) IsEditingFields = false;
    }

    // ── Column, board, completion, snooze, archive, delete, assignee ──

    [RelayCommand]
    private Task MoveToColumnAsync(BoardColumn column) =>
        ChangeAsync(() => _tasks.MoveToColumnAsync(Card.Task.Id, column.Id));

    private async Task LoadMoveColumnsAsync(BoardOption? board)
    {
        MoveColumns.Clear();
        SelectedMoveColumn = null;
        if (board is null) return;
        try
        {
            foreach (var column in await _boardQueries.GetColumnsAsync(board.Scope)) MoveColumns.Add(column);
            SelectedMoveColumn = MoveColumns.FirstOrDefault();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
    }

    /// <summary>Moves the task to the column chosen on another board.</summary>
    [RelayCommand]
    private async Task MoveToBoardAsync()
    {
        if (SelectedMoveColumn is not { } column) return;
        await ChangeAsync(() => _tasks.MoveToColumnAsync(Card.Task.Id, column.Id));
        if (Error is null) SelectedMoveBoard = null;
    }

    [RelayCommand]
    private Task CompleteAsync() => ChangeAsync(() => _tasks.CompleteAsync(Card.Task.Id));

    [RelayCommand]
    private Task ReopenAsync() => ChangeAsync(() => _tasks.ReopenAsync(Card.Task.Id));

    [RelayCommand]
    private Task SetCompletedOnAsync(DateOnly date) => ChangeAsync(() => _tasks.SetCompletedOnAsync(Card.Task.Id, date));

    /// <summary>Puts the due date off to tomorrow or next Monday.</summary>
    [RelayCommand]
    private async Task SnoozeAsync(SnoozeOption option)
    {
        Error = null;
        try
        {
            await ApplyAsync(_actions.SetDueAsync(Card, Snooze.Date(option, DateOnly.FromDateTime(DateTime.Now))));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
    }

    [RelayCommand]
    private Task ArchiveAsync() => ChangeAsync(() => _tasks.ArchiveAsync(Card.Task.Id));

    [RelayCommand]
    private Task RestoreAsync() => ChangeAsync(() => _tasks.RestoreAsync(Card.Task.Id));

    /// <summary>Deletes the task for good, after both confirmations, and closes the sheet.</summary>
    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (!await _dialogs.ConfirmDeleteAsync(L.T("Apagar a tarefa \"{0}\"?", Card.Title), L.T("Apagar"))) return;
        Error = null;
        try
        {
            await _tasks.DeleteAsync(Card.Task.Id);
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
    }

    [RelayCommand]
    private async Task AssignAsync(AssigneeOption assignee)
    {
        Error = null;
        try
        {
            await ApplyAsync(_actions.AssignAsync(Card, assignee.UserId));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
            SyncSelectedAssignee();
        }
    }

    // ── Checklist ──

    [RelayCommand]
    private async Task AddChecklistItemAsync()
    {
        var text = NewChecklistItem.Trim();
        if (text.Length == 0) return;
        await ChecklistChangeAsync(() => _checklists.AddAsync(Card.Task.Id, text));
        if (Error is null) NewChecklistItem = string.Empty;
    }

    /// <summary>The item's box was just ticked or cleared (IsDone already holds the new state).</summary>
    [RelayCommand]
    private Task ToggleChecklistItemAsync(ChecklistItemViewModel item) =>
        ChecklistChangeAsync(() => _checklists.SetDoneAsync(item.Item.Id, item.IsDone));

    [RelayCommand]
    private void EditChecklistItem(ChecklistItemViewModel item)
    {
        item.EditText = item.Text;
        item.IsEditing = true;
    }

    [RelayCommand]
    private void CancelChecklistEdit(ChecklistItemViewModel item)
    {
        item.IsEditing = false;
        item.EditText = item.Text;
    }

    /// <summary>Renames the item; an empty text deletes it.</summary>
    [RelayCommand]
    private async Task SaveChecklistItemAsync(ChecklistItemViewModel item)
    {
        var text = item.EditText.Trim();
        item.IsEditing = false;
        if (text.Length == 0) await DeleteChecklistItemAsync(item);
        else if (text != item.Text) await ChecklistChangeAsync(() => _checklists.RenameAsync(item.Item.Id, text));
    }

    [RelayCommand]
    private Task DeleteChecklistItemAsync(ChecklistItemViewModel item) =>
        ChecklistChangeAsync(() => _checklists.DeleteAsync(item.Item.Id));

    /// <summary>One change of the checklist, then the checklist and the card (its progress) again.</summary>
    private Task ChecklistChangeAsync(Func<Task> change) => ChangeAsync(async () =>
    {
        try { await change(); }
        finally { await LoadChecklistAsync(); }
    });

    // ── Links ──

    [RelayCommand]
    private async Task SetParentAsync()
    {
        if (SelectedParent is not { } parent) return;
        await LinkChangeAsync(() => _links.SetParentAsync(Card.Task.Id, parent.Task.Id));
        // Cleared once the pick is sent: a picker cleared while it is still setting its choice keeps showing it.
        SelectedParent = null;
    }

    [RelayCommand]
    private Task DetachFromParentAsync() => LinkChangeAsync(() => _links.DetachFromParentAsync(Card.Task.Id));

    /// <summary>A new task in the same column, under this one.</summary>
    [RelayCommand]
    private async Task AddSubtaskAsync()
    {
        var title = NewSubtask.Trim();
        if (title.Length == 0) return;
        var task = Card.Task;
        await LinkChangeAsync(async () =>
        {
            var created = await _tasks.CreateAsync(new NewTask(title, task.BoardId, task.ColumnId, null, null, []));
            await _links.SetParentAsync(created.Id, task.Id);
        });
        if (Error is null) NewSubtask = string.Empty;
    }

    [RelayCommand]
    private async Task AddBlockerAsync()
    {
        if (SelectedBlocker is not { } blocker) return;
        await LinkChangeAsync(() => _links.AddBlockerAsync(Card.Task.Id, blocker.Task.Id));
        SelectedBlocker = null;
    }

    [RelayCommand]
    private Task RemoveBlockerAsync(LinkedTask blocker) =>
        LinkChangeAsync(() => _links.RemoveBlockerAsync(Card.Task.Id, blocker.Id));

    /// <summary>Opens the linked task in its own sheet.</summary>
    [RelayCommand]
    private Task OpenLinkedAsync(LinkedTask link) => _openTask(link.Id);

    /// <summary>A task link in a comment or the description (task:&lt;id&gt;) opens that task.</summary>
    public void OpenTask(Guid taskId) => _ = _openTask(taskId);

    private Task LinkChangeAsync(Func<Task> change) => ChangeAsync(async () =>
    {
        await change();
        await LoadLinksAsync();
    });

    // ── Comment rows ──

    private void CloseInlineBoxes()
    {
        foreach (var comment in Comments)
        {
            comment.IsEditing = false;
            comment.IsReplying = false;
        }
    }

    /// <summary>Answers a comment in the box below it; the composer's files go with the answer.</summary>
    [RelayCommand]
    private void Reply(CommentItemViewModel item)
    {
        CloseInlineBoxes();
        item.Draft = string.Empty;
        item.IsReplying = true;
        ReplyingTo = item;
    }

    [RelayCommand]
    private void CancelReply() => CancelInline(ReplyingTo);

    [RelayCommand]
    private void EditComment(CommentItemViewModel item)
    {
        CloseInlineBoxes();
        item.Draft = item.Comment.Body ?? string.Empty;
        item.IsEditing = true;
    }

    [RelayCommand]
    private void CancelInline(CommentItemViewModel? item)
    {
        if (item is null) return;
        item.IsEditing = false;
        item.IsReplying = false;
        if (ReplyingTo == item) ReplyingTo = null;
    }

    /// <summary>Sends the inline box: the edit of the comment, or the answer to it.</summary>
    [RelayCommand]
    private async Task SubmitInlineAsync(CommentItemViewModel item)
    {
        if (item.IsReplying)
        {
            item.IsReplying = false;
            ReplyingTo = item;
            NewComment = item.Draft;
            await SendCommentCommand.ExecuteAsync(null);
            return;
        }
        var body = item.Draft.Trim();
        if (body.Length == 0) return;
        CommentError = null;
        try
        {
            await _comments.EditAsync(item.Comment.Id, WithMentionTokens(body));
            item.IsEditing = false;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            CommentError = ex.Message;
            return;
        }
        await Task.WhenAll(LoadCommentsAsync(), LoadHistoryAsync());
    }

    [RelayCommand]
    private Task TogglePinAsync(CommentItemViewModel item) => PinAsync(item, !item.IsPinned);

    [RelayCommand]
    private Task UnpinCommentAsync(CommentItemViewModel item) => PinAsync(item, false);

    private async Task PinAsync(CommentItemViewModel item, bool pinned)
    {
        CommentError = null;
        try
        {
            var changed = await _comments.SetPinnedAsync(item.Comment.Id, pinned);
            var index = Comments.IndexOf(Comments.FirstOrDefault(c => c.Comment.Id == changed.Id)!);
            if (index >= 0) Comments[index] = ToItem(changed);
            await LoadPinnedAsync();
            RebuildFeed();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            CommentError = ex.Message;
        }
    }

    /// <summary>Opens the comment's earlier wordings below it, or closes them.</summary>
    [RelayCommand]
    private async Task ToggleHistoryAsync(CommentItemViewModel item)
    {
        if (item.IsHistoryOpen)
        {
            item.IsHistoryOpen = false;
            return;
        }
        item.HistoryError = null;
        item.IsHistoryOpen = true;
        try
        {
            var revisions = await _comments.GetRevisionsAsync(item.Comment.Id);
            item.Revisions.Clear();
            foreach (var revision in revisions) item.Revisions.Add(new CommentRevisionItem(revision));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            item.HistoryError = ex.Message;
        }
    }

    /// <summary>Sets or clears the reader's reaction with emoji (the emoji picker's choice, or a chip's).</summary>
    public async Task ReactAsync(CommentItemViewModel item, string emoji)
    {
        CommentError = null;
        try
        {
            var changed = await _comments.ToggleReactionAsync(item.Comment.Id, emoji);
            var index = Comments.IndexOf(item);
            if (index < 0) index = Comments.IndexOf(Comments.FirstOrDefault(c => c.Comment.Id == changed.Id)!);
            if (index >= 0) Comments[index] = ToItem(changed);
            RebuildFeed();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            CommentError = ex.Message;
        }
    }

    // ── Files ──

    /// <summary>Files picked on the disk go beside the message, each refused there when too big.</summary>
    public Task AddFilesAsync(IReadOnlyList<string> paths)
    {
        var errors = new List<string>();
        foreach (var path in paths)
        {
            AddPendingFile(Path.GetFileName(path), new FileInfo(path).Length, () => Task.FromResult<Stream>(File.OpenRead(path)));
            if (AttachmentError is { } error) errors.Add(error);
        }
        AttachmentError = errors.Count > 0 ? string.Join("\n", errors) : null;
        return Task.CompletedTask;
    }
}
