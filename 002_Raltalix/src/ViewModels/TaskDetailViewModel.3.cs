/*
 * Backs the task sheet. Each editable field is an observable property, and its change handler
 * either returns early or runs a command. It returns early while a sync flag is set, when the new
 * value is null, or when the value already matches the card. Every command builds a notice text
 * and a payload factory and awaits RunMutationThenRefreshAsync with them. Where that call's bool
 * result is kept, it gates follow-up steps such as toasts or the monthly-choice flag. Picking a
 * new Card raises notices for the dependent flags and then runs the Sync methods that copy the
 * card into the editors.
 */
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Dtos;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

/// <summary>The task sheet: one task's fields, dates, repeat, labels, links and checklist, each change sent to the server.</summary>
public partial class TaskDetailViewModel : SheetViewModel
{
    /// <summary>
    /// The task being shown. Most handlers dereference it with `!`, so they assume a card is set
    /// before any editor can change.
    /// </summary>
    [ObservableProperty] private TaskCardViewModel? _card;
    [ObservableProperty] private string _route = "";
    [ObservableProperty] private BoardColumn? _selectedColumn;
    [ObservableProperty] private DateTime? _completedDate;
    [ObservableProperty] private DateTime? _dueDate;
    [ObservableProperty] private DateTime? _startDate;
    [ObservableProperty] private RepeatOption? _selectedRepeat;
    [ObservableProperty] private decimal? _repeatInterval;
    [ObservableProperty] private string _descriptionText = "";
    [ObservableProperty] private bool _isEditingDescription;
    [ObservableProperty] private string _workingTitle = "";
    [ObservableProperty] private string _selectedDuration = "";
    [ObservableProperty] private string _descriptionDraft = "";

    [ObservableProperty] private bool _isEditingFields;
    [ObservableProperty] private string _fieldsDraft = "";

    [ObservableProperty] private TaskCardViewModel? _selectedBlocker;
    [ObservableProperty] private TaskCardViewModel? _selectedParent;
    [ObservableProperty] private string _newComment = "";
    [ObservableProperty] private bool _showHistory;

    /// <summary>True while this sheet has the history showing in split view.</summary>
    public bool IsShowingHistory => UsesSplitSections && ShowHistory;

    /// <summary>The assignee picker's current choice.</summary>
    [ObservableProperty] private AssigneeOption? _selectedAssignee;
    [ObservableProperty] private string _extraPeople = "";
    /// <summary>
    /// While true, OnSelectedAssigneeChanged returns without assigning, so setting the picker from
    /// code sends no request.
    /// </summary>
    private bool _syncingAssignee;

    /// <summary>A card's just been picked: refresh what depends on it and sync the editors.</summary>
    partial void OnCardChanged(TaskCardViewModel? value)
    {
        // Runs after Card already holds the new task. The editor handlers that the Sync calls
        // below trigger therefore compare against the new task's values.
        NotifyCompletion();
        OnPropertyChanged(nameof(CanAddSubtasks));
        OnPropertyChanged(nameof(CanSetParent));
        OnPropertyChanged(nameof(CanComposeActions));
        OnPropertyChanged(nameof(CanEdit));
        OnPropertyChanged(nameof(CanMoveToBoard));
        OnPropertyChanged(nameof(HasBoardFields));
        SyncFields();
        SyncSelectedColumn();
        SyncSelectedAssignee();
    }

    partial void OnSelectedColumnChanged(BoardColumn? value)
    {
        // Skips syncing, a null pick and the task's current column. Re-selecting the column the
        // task is already in sends nothing.
        if (_syncingColumn || value is null || value.Id == Card!.Task.ColumnId)
            return;
        MoveToColumnCommand.Execute(value);
    }

    /// <summary>The inline done-date editor changed: persist it.</summary>
    partial void OnCompletedDateChanged(DateTime? value)
    {
        if (_syncingCompletedDate || value is null)
            return;
        // Only the calendar day is kept, so a time picked on the same day is not a change.
        // Clearing the editor (null) sends nothing from here.
        DateOnly updated = DateOnly.FromDateTime(value.Value);
        if (updated != Card!.CompletedOn)
            SetCompletedOnCommand.Execute(updated);
    }

    /// <summary>The inline date editors changed: persist through the same path as Save Dates.</summary>
    partial void OnDueDateChanged(DateTime? value)
    {
        if (_syncingFields)
            return;
        // A null editor value means no due date. The save runs only when the day differs from
        // Card.Task.DueDate, and SaveDates sends the due and start dates together.
        DateOnly? updated = value.HasValue ? DateOnly.FromDateTime(value.Value) : null;
        if (updated != Card!.Task.DueDate)
            SaveDatesCommand.Execute(null);
    }

    partial void OnStartDateChanged(DateTime? value)
    {
        if (_syncingFields)
            return;
        DateOnly? updated = value.HasValue ? DateOnly.FromDateTime(value.Value) : null;
        if (updated != Card!.Task.StartDate)
            SaveDatesCommand.Execute(null);
    }

    /// <summary>The schedule editor: a change of the repeat (or its interval) goes straight through.</summary>
    partial void OnSelectedRepeatChanged(RepeatOption? value)
    {
        SaveRepeat();
    }

    partial void OnRepeatIntervalChanged(decimal? value)
    {
        SaveRepeat();
    }

    /// <summary>The description editor's text: drafted as you type.</summary>
    partial void OnDescriptionTextChanged(string value)
    {
        // Drafts are saved only while the description editor is open. They are keyed by
        // "description" and the task id, so each task keeps its own draft.
        if (IsEditingDescription)
            _cache?.SaveDraft("description", Card!.Task.Id, value);
    }

    /// <summary>A picked blocker: add it as a blocker.</summary>
    partial void OnSelectedBlockerChanged(TaskCardViewModel? value)
    {
        if (value is null)
            return;
        // AddBlocker reads SelectedBlocker and then clears it. That re-enters this handler with
        // null, which the guard above stops.
        AddBlockerCommand.Execute(null);
    }

    /// <summary>A picked parent: set it, once per pick.</summary>
    partial void OnSelectedParentChanged(TaskCardViewModel? value)
    {
        if (value is null)
            return;
        // SetParent clears SelectedParent before sending. The null that re-enters here returns at
        // the guard, so one pick gives one request.
        SetParentCommand.Execute(null);
    }

    /// <summary>The comment box's text: drafted as you type, and others are told you're typing.</summary>
    partial void OnNewCommentChanged(string value)
    {
        // Saved on every change, including an empty box, so the stored draft always tracks the
        // text. Only non-blank text triggers TellTyping.
        _cache?.SaveDraft("comment", Card!.Task.Id, value);
        if (!string.IsNullOrWhiteSpace(value))
            TellTyping();
    }

    /// <summary>The history toggle changed: rebuild the feed.</summary>
    partial void OnShowHistoryChanged(bool value)
    {
        RebuildFeed();
    }

    /// <summary>Any pick of the assignee picker other than the current assignee: assign, once.</summary>
    partial void OnSelectedAssigneeChanged(AssigneeOption? value)
    {
        // Only a pick whose UserId differs from the task's current assignee sends an assign
        // request.
        if (_syncingAssignee || value is null || value.UserId == Card!.Task.AssignedToUserId)
            return;
        AssignCommand.Execute(value);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task MoveToColumnAsync(BoardColumn column)
    {
        // With MovingBoardForm, the move carries the whole form: title, description, duration and
        // the column's field values. Otherwise the payload is only the target column id.
        await RunMutationThenRefreshAsync(RaltalixCopy.MovedTask(Route, column.Name), () =>
            MovingBoardForm
                ? new SaveTaskFieldsRequest(
                    Route,
                    WorkingTitle.Trim(),
                    DescriptionText.Trim(),
                    SelectedDuration.Trim(),
                    toColumnId: column.Id,
                    columnFields: ColumnFields.BuildWrite())
                : new { toColumnId = column.Id });
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SetCompletedOnAsync(DateOnly date)
    {
        // The column is read before the mutation, because the refresh can change Card. The nudge
        // then depends on the column the task was in, a Release or Chambers kind.
        BoardColumn? done = Card!.Column;
        // The date goes as zero-padded yyyy-MM-dd text.
        await RunMutationThenRefreshAsync(RaltalixCopy.DoneOn(Route, date), () => new { on = date.ToString("yyyy-MM-dd") });
        if (done?.Kind is ColumnKind.Release or ColumnKind.Chambers)
            m.Nudge();
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task CompleteAsync()
    {
        BoardColumn? done = Card!.Column;
        await RunMutationThenRefreshAsync(RaltalixCopy.DoneFor(Route), () => new { });
        if (done?.Kind is ColumnKind.Release or ColumnKind.Chambers)
            m.Nudge();
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task ReopenAsync()
    {
        await RunMutationThenRefreshAsync(RaltalixCopy.ReopenedTask(Route), () => new ReopenTaskRequest(null, false));
    }

    [RelayCommand]
    private async Task CommitTitleAsync()
    {
        string newTitle = (WorkingTitle ?? "").Trim();
        // A blank title or one equal to the card's title restores the editor and sends nothing.
        // For example, "  Plan  " against a card titled "Plan" trims to a match.
        if (string.IsNullOrWhiteSpace(newTitle) || newTitle == Card!.Title)
        {
            WorkingTitle = Card!.Title;
            return;
        }

        await RunMutationThenRefreshAsync(RaltalixCopy.RenamedTo(Route, newTitle), () => new { newTitle });
    }

    [RelayCommand]
    private void RevertTitle()
    {
        WorkingTitle = Card!.Title;
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SetPriorityAsync(TaskPriority? priority)
    {
        // Null and Normal are treated alike: both send (int)TaskPriority.Normal with the "Cleared"
        // notice.
        await RunMutationThenRefreshAsync(priority is null or TaskPriority.Normal ? $"Cleared {Route} priority" : $"Set {Route} priority to {priority}", () => new { priority = (int)(priority ?? TaskPriority.Normal) });
    }

    // A due date is sent with the local timezone so the server places it on the right calendar day.
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SaveDatesAsync()
    {
        var dueDate = DueDate.HasValue ? DateOnly.FromDateTime(DueDate.Value) : (DateOnly?)null;
        // Both dates are sent as yyyy-MM-dd or null. A timezone goes only alongside a due date;
        // the start date never carries one.
        await RunMutationThenRefreshAsync("Saved dates", () => new { due = dueDate?.ToString("yyyy-MM-dd"), start = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value).ToString("yyyy-MM-dd") : null, dueTimezone = dueDate is null ? null : Telling.BestEffortIanaTimeZone() });
    }

    [RelayCommand]
    private void ClearDue()
    {
        DueDate = null;
        SaveDatesCommand.Execute(null);
    }

    [RelayCommand]
    private void ClearStart()
    {
        StartDate = null;
        SaveDatesCommand.Execute(null);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SaveRepeatAsync((TaskRecurrence, DateOnly?) args)
    {
        // A monthly repeat is not sent unless MonthlyParamsOk holds; the command just returns.
        if (args.Item1 == TaskRecurrence.Monthly && !MonthlyParamsOk)
            return;

        // The interval is sent only when it is at least 1, cast to int, so 2.7 becomes 2. A null
        // or 0 interval sends null. startFrom comes from the start-date editor.
        bool ok = await RunMutationThenRefreshAsync(m.FriendlySummaryOf(Card!) is var summary && summary == args.Item1.ToString() ? "Repeats cleared" : $"Repeats {args.Item1}", () => new
        {
            recurrence = (int)args.Item1, recurrenceDay = args.Item2?.ToString("yyyy-MM-dd"),
            recurrenceInterval = RepeatInterval is { } iv && iv >= 1 ? (int)iv : (int?)null, startFrom = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : (DateOnly?)null,
        });
        // True only after a successful monthly save; any other outcome clears it.
        RepeatNeedsMonthlyChoice = ok && args.Item1 == TaskRecurrence.Monthly;
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task ToggleLabelAsync(LabelToggle toggle)
    {
        // toggle.On is the label's current state, so an unset label is being added. The payload is
        // the full id list after the change. With labels A and B, adding C sends A, B, C and
        // removing B sends A. Null card labels count as none.
        bool adding = !toggle.On;
        return RunMutationThenRefreshAsync(adding ? $"Labelled {toggle.Label.Name}" : $"Removed label {toggle.Label.Name}",
            () => new
            {
                labelIds = (adding
                    ? (Card!.Labels ?? Array.Empty<TaskLabelViewModel>()).Select(l => l.Id).Concat(new[] { toggle.Label.Id })
                    : (Card!.Labels ?? Array.Empty<TaskLabelViewModel>()).Select(l => l.Id).Where(id => id != toggle.Label.Id)).ToArray(),
            });
    }

    /// <summary>
    /// The draft starts from the saved text, so cancelling drops the edits and DescriptionText
    /// stays as it was.
    /// </summary>
    [RelayCommand] private void EditDescription() { DescriptionDraft = DescriptionText; IsEditingDescription = true; }
    [RelayCommand] private void CancelDescription() { IsEditingDescription = false; }

    [RelayCommand]
    private async Task SaveDescriptionAsync()
    {
        // DescriptionText is set while IsEditingDescription is still true, so the draft handler
        // stores it once more. The payload then reads the updated DescriptionText.
        DescriptionText = DescriptionDraft;
        IsEditingDescription = false;
        await RunMutationThenRefreshAsync("Tweaked the description", () => new { description = DescriptionText });
    }

    // The fields editor: every property on the card in one edited-and-saved-later form.
    [RelayCommand]
    private async Task EditFieldsAsync()
    {
        // The form's text starts from the description. Board columns are loaded only when
        // MovingBoardForm is off, before the form is shown.
        FieldsDraft = DescriptionText;
        if (!MovingBoardForm)
            await LoadBoardColumnsAsync();
        IsEditingFields = true;
    }

    [RelayCommand] private void CancelFields() { IsEditingFields = false; }

    [RelayCommand]
    private async Task SaveFieldValuesAsync()
    {
        // Labels are diffed against Original. Ids in Original but no longer on the card are
        // removed, and ids on the card but not in Original are added. Labels that are both
        // IsParent and IsVirtualLabel appear in neither list. Without Original nothing is removed
        // and every current label is added.
        var toRemove = Original?.Labels?.Where(l => !(l.IsParent && l.IsVirtualLabel) && (Card!.Labels?.All(kept => kept.Id != l.Id) ?? true)).Select(l => l.Id).ToArray() ?? [];
        var toAdd = (Card!.Labels ?? Array.Empty<TaskLabelViewModel>()).Where(l => !(l.IsParent && l.IsVirtualLabel) && (Original?.Labels?.All(had => had.Id != l.Id) ?? true)).Select(l => l.Id).ToArray();
        var dueDate = DueDate.HasValue ? DateOnly.FromDateTime(DueDate.Value) : (DateOnly?)null;
        var startDate = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : (DateOnly?)null;

        // A column id is sent only for the moving-board form with a chosen column that differs
        // from the task's own.
        var toColumnId = MovingBoardForm && SelectedColumn is not null && SelectedColumn.Id != Card.Task.ColumnId ? SelectedColumn.Id : (Guid?)null;

        // Both payload shapes carry the same values. The interval is null when the repeat is Never
        // or the interval is below 1, and SelectedRepeat is assumed to be set.
        await RunMutationThenRefreshAsync("Tweaked the fields", () =>
            MovingBoardForm
                ? new SaveTaskFieldsRequest(
                    Route,
                    WorkingTitle.Trim(),
                    FieldsDraft.Trim(),
                    SelectedDuration.Trim(),
                    toColumnId,
                    dueDate,
                    DueDate is not null && Telling.BestEffortIanaTimeZone() is { } tz ? tz : null,
                    startDate,
                    (int)SelectedRepeat!.Value,
                    SelectedRepeat == RepeatOption.Never || RepeatInterval is not ({ } iv and >= 1) ? null : (int)iv,
                    toAddLabelIds: toAdd,
                    toRemoveLabelIds: toRemove,
                    columnFields: ColumnFields.BuildWrite())
                : new
                {
                    title = WorkingTitle.Trim(), description = FieldsDraft.Trim(),
                    remainingDuration = SelectedDuration.Trim(),
                    dueDate, dueTimezone = DueDate is null || Telling.BestEffortIanaTimeZone() is not { } zone ? (string?)null : zone,
                    startDate, recurrence = (int)SelectedRepeat!.Value,
                    recurrenceInterval = SelectedRepeat == RepeatOption.Never || RepeatInterval is not ({ } interval and >= 1) ? (int?)null : (int)interval,
                    toAddLabelIds = toAdd, toRemoveLabelIds = toRemove,
                });
        // HasError is read after the await. The editor closes only when the save left no error,
        // and in split sections the sheet also asks to close.
        if (!HasError)
        {
            IsEditingFields = false;
            if (UsesSplitSections)
                IsCloseRequested = true;
        }
    }

    /// <summary>Task → board column, together with the new column's own fields.</summary>
    [RelayCommand]
    private async Task MoveToBoardAsync()
    {
        // Nothing is sent without a chosen column or when it is the task's current column.
        if (SelectedColumn is null || SelectedColumn.Id == Card!.Task.ColumnId)
            return;
        await RunMutationThenRefreshAsync(RaltalixCopy.MovedTask(Route, SelectedColumn.Name), () => new
        {
            toColumnId = SelectedColumn.Id, title = WorkingTitle.Trim(), description = DescriptionText.Trim(),
            remainingDuration = SelectedDuration.Trim(), columnFields = ColumnFields.BuildWrite(),
        });
    }

    /// <summary>Pushes the task the option's number of days out and persists it.</summary>
    [RelayCommand]
    private async Task SnoozeAsync(SnoozeOption option)
    {
        // The request asks to count from the due date if it lies ahead and to reschedule if there
        // is room.
        bool ok = await RunMutationThenRefreshAsync($"Snoozed {Route} {option.Label}", () => new { days = option.Days, fromDueIfFuture = true, reschedulableIfRoom = true });
        if (ok && option.Days == SnoozeOption.UntilJust)
        {
            // Only after a successful UntilJust snooze is the last write result read. It toasts
            // the requested against the resulting days, and nothing is shown when that result is
            // null.
            var t = (await m.PingAsync())?.LastWriteResult;
            if (t is not null)
                m.Toast(RaltalixCopy.ShortenHasRoom(t.RequestedDays, t.ResultDays), 4);
        }
    }

    [RelayCommand]
    private async Task ArchiveAsync()
    {
        await RunMutationThenRefreshAsync(RaltalixCopy.ArchivedIt(Route), () => new
        {
            archived = true,
        });
    }

    [RelayCommand]
    private async Task RestoreAsync()
    {
        // Restoring clears both the archived and done flags in one request.
        await RunMutationThenRefreshAsync(RaltalixCopy.RestoredIt(Route), () => new
        {
            archived = false,
            done = false,
        });
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (!await RunMutationThenRefreshAsync(RaltalixCopy.DeletedForeverIt(Route), () => new { }))
            return;
        SavedEvent = RaltalixCopy.DeletedForeverEvent(Route);
        EditSaved();
    }

    /// <summary>Moves the task under the parent card named in the picker.</summary>
    [RelayCommand]
    private async Task SetParentAsync()
    {
        if (SelectedParent is null)
            return;
        // The route is copied before the picker is cleared, because clearing re-enters
        // OnSelectedParentChanged with null.
        string parent = SelectedParent.Route;
        SelectedParent = null;
        await RunMutationThenRefreshAsync(RaltalixCopy.MovedUnderParent(Route, parent), () => new { parent });
    }

    /// <summary>Splits the task into children through the assistant.</summary>
    [RelayCommand]
    private async Task SplitWithAssistantAsync()
    {
        try
        {
            // Columns are fetched fresh and stored before the split. A null or empty answer shows
            // a toast and sends nothing, and any exception becomes a toast.
            BoardColumns = await api.ColumnsAsync(Card!.Project);
            var children = await m.TaskSplitter.AskAsync(Card.Title, Card.Description, Card.Project, BoardColumns.ToArray());
            if (children is null || children.Count == 0)
            {
                m.Toast(RaltalixCopy.SharonCouldNotThink, 4);
                return;
            }
            await RunMutationThenRefreshAsync(RaltalixCopy.SplitInto(Route, children.Count), () => new { children });
        }
        catch (Exception ex) { m.Toast(RaltalixResilience.SharonAliveError(ex), 8); }
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task AddSubtaskAsync()
    {
        // A blank or whitespace-only entry sends nothing. preservingPendingSubtask is passed along
        // with the append request.
        string sub = (NewSubtask ?? "").Trim();
        if (sub.Length == 0)
            return;
        await RunMutationThenRefreshAsync(RaltalixCopy.AddedSubtask(Route, sub),
            () => new { append = sub }, preservingPendingSubtask: true);
    }

    [RelayCommand]
    private async Task AddBlockerAsync()
    {
        if (SelectedBlocker is null)
            return;
        // Copied before clearing, for the same re-entry reason as SetParent.
        string? blocker = SelectedBlocker.Route;
        SelectedBlocker = null;
        await RunMutationThenRefreshAsync($"Blocked {Route} on {blocker}",
            () => new { addBlockerRoute = blocker });
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task RemoveBlockerAsync(LinkedTask? blocker)
    {
        // Returns when the link or its route is null.
        if (blocker?.Route is not string route)
            return;
        await RunMutationThenRefreshAsync($"Removed blocker {route} from {Route}",
            () => new { removeBlockerRoute = route });
    }

    [RelayCommand]
    private async Task DetachFromParentAsync()
    {
        // Detaching runs only when the card has a parent route, which also names the parent in the
        // notice.
        if (Card?.ParentRoute is not { } parent)
            return;
        await RunMutationThenRefreshAsync(RaltalixCopy.MovedOutFromUnderParent(Route, parent), () => new { detachFromParent = true });
    }

    /// <summary>A sub-task, blocker or parent link chosen in the sheet: open that card's editor.</summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task OpenLinkedAsync(LinkedTask? link) => link is null ? Task.CompletedTask : m.OpenTaskSheetAsync(link.Route, link.Title, link.Project);

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task AddChecklistItemAsync()
    {
        // Blank items are ignored; otherwise the trimmed text is appended with
        // preservingPendingChecklistItem set.
        string item = (NewChecklistItem ?? "").Trim();
        if (item.Length == 0)
            return;
        await RunMutationThenRefreshAsync(RaltalixCopy.AddedChecklistItem(Route, item),
            () => new { append = item }, preservingPendingChecklistItem: true);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task ToggleChecklistItemAsync(ChecklistItemViewModel? item)
    {
        if (Card is null || item is null)
            return;
        // The notice uses the flipped state. The server is told the item's Index, not its text.
        string notice = RaltalixCopy.ChecklistNowItems(Route, item.Text, !item.IsChecked);
        await RunMutationThenRefreshAsync(notice, () => new { toggleChecklistItem = item.Index });
    }

    /// <summary>Edit an item of the checklist — only while it's not checked off.</summary>
    [RelayCommand]
    private void EditChecklistItem(ChecklistItemViewModel? item)
    {
        // Checked items cannot be edited. The draft starts from the item's current text.
        if (item is null || item.IsChecked)
            return;
        item.IsEditing = true;
        item.Draft = item.Text;
    }

    [RelayCommand]
    private void CancelChecklistEdit(ChecklistItemViewModel? item)
    {
        if (item is not null)
            item.IsEditing = false;
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SaveChecklistItemAsync(ChecklistItemViewModel? item)
    {
        if (Card is null || item is null)
            return;
        string draft = (item.Draft ?? "").Trim();
        string oldText = item.Text;
        // An empty draft removes the item by Index. A draft equal to the old text just closes the
        // editor with no request. Any other text is sent, and closing the editor is passed as the
        // defer step.
        if (draft.Length == 0)
        {
            // Clearing an item and saving deletes it.
            await RunMutationThenRefreshAsync(RaltalixCopy.RemovedChecklistItem(Route, oldText), () => new { removeChecklistItem = item.Index });
            return;
        }
        if (draft == oldText)
        {
            item.IsEditing = false;
            return;
        }
        string notice = RaltalixCopy.ChecklistNowText(Route, oldText, draft);
        await RunMutationThenRefreshAsync(notice, () => new { editChecklistItem = item.Index, text = draft }, defer: () => item.IsEditing = false);
    }
}
