/*
 * Lets the main board view select many task cards and apply one bulk action to all of them. Taps,
 * holds and context menus change the `_selected` id set, and `SyncSelection` trims that set to the
 * loaded cards, marks each card and raises change notices for every dependent list. The bulk
 * commands all go through `ApplyBulkAsync`, which builds one request, drops leaving cards at once,
 * calls the bulk service, reloads and reports partial failures. The same class also runs a timed
 * notice with an optional action, pull-to-refresh, and the check for whether a card may be swiped.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using Avalonia.Threading;
using Raltalix.Core.Enums;
using Raltalix.Client;
using Raltalix.Core;
using BulkAction = Raltalix.Core.Services.BulkAction;

namespace Raltalix.ViewModels;

public partial class MainViewModel : ViewModelBase, IColumnEditor, ITaskActions
{
    /// <summary>
    /// Looks up a title only in `_cardCache`, so a task that was never cached gives null rather
    /// than a lookup.
    /// </summary>
    private string? TaskTitle(Guid taskId) =>
        _cardCache.TryGetValue(taskId, out var cached) ? cached.Item2.Task.Title : null;

    /// <summary>
    /// Rebuilds each card's extra list cells from `_listExtra`, then rebuilds the headers to match.
    /// </summary>
    private void FillListColumns(IEnumerable<TaskCardViewModel> cards)
    {
        foreach (var card in cards)
        {
            // When no extra columns are set and the card has none either, the empty list is left
            // as it is instead of being replaced by a new empty one.
            if (_listExtra.Count == 0 && card.ExtraCells.Count == 0) continue;
            card.ExtraCells = _listExtra
                .Select(o => new ListCell(o.Text(card, TaskTitle)))
                .ToList();
        }
        // Headers are cleared and refilled after the cells, so both follow the same `_listExtra`
        // order.
        ListExtraHeaders.Clear();
        foreach (var option in _listExtra)
            ListExtraHeaders.Add(new ListColumnHeader(option, ListSort.ExtraHeader(option)));
        // `ListMinWidth` depends on `_listExtra.Count`, so the view is told to measure it again.
        OnPropertyChanged(nameof(ListMinWidth));
    }

    public bool ShowListBoardColumn => SelectedBoard is { IsAllBoards: true, IsSharedTasks: false };

    /// <summary>
    /// Fixed column widths plus 156 per extra column. With the board column shown and no extras the
    /// result is 260 + 450 + 498 = 1208. Without the board column and with two extras it is 260 +
    /// 300 + 498 + 312 = 1370.
    /// </summary>
    public double ListMinWidth =>
        260 + 150 * (ShowListBoardColumn ? 3 : 2) + 110 + 90 + 110 + 112 + 28 + 48 + _listExtra.Count * 156;

    public int SelectedCount => _selected.Count;
    public bool HasSelection => _selected.Count > 0;
    /// <summary>
    /// The plural text is used for every count except exactly one, so zero also reads as plural.
    /// </summary>
    public string SelectionText => _selected.Count != 1
        ? Core.Localization.L.T("{0} selecionadas", _selected.Count)
        : Core.Localization.L.T("1 selecionada");

    /// <summary>
    /// Bulk actions that need columns, labels or fields only work on a single real board, not on
    /// the all-boards view.
    /// </summary>
    public bool CanBoardBulk => IsSelecting && SelectedBoard is { IsAllBoards: false };
    public IReadOnlyList<Core.Models.BoardColumn> BulkColumns =>
        CanBoardBulk ? _loadedColumns : [];
    public IReadOnlyList<Core.Models.Label> BulkLabels =>
        CanBoardBulk ? _loadedLabels.Values.ToList() : [];
    public bool HasBulkLabels => BulkLabels.Count > 0;
    public bool HasBulkFields => CanBoardBulk && _loadedFields.Count > 0;
    public ObservableCollection<FieldEditor> BulkFieldEditors { get; } = [];

    // Candidate parents and blockers: unselected, unarchived cards matching
    // the query, capped so the list stays short.
    private IEnumerable<TaskCardViewModel> BulkTargets() => CanBoardBulk
        ? _loadedCards.Where(c => !_selected.Contains(c.Task.Id) && !c.IsArchived)
            .Where(c => BulkTargetQuery.Length == 0
                || c.SearchText.Contains(Core.Services.TaskSearch.Normalize(BulkTargetQuery)))
            .Take(50)
        : [];
    /// <summary>
    /// Only cards that have no parent of their own are offered as parents.
    /// </summary>
    public IReadOnlyList<BulkChoice> BulkParentCandidates =>
        BulkTargets().Where(c => c.Task.ParentTaskId is null).Select(c => TaskChoice(c, BulkSetParentCommand)).ToList();
    public IReadOnlyList<BulkChoice> BulkBlockerCandidates =>
        BulkTargets().Select(c => TaskChoice(c, BulkAddBlockerCommand)).ToList();
    private static BulkChoice TaskChoice(TaskCardViewModel card, System.Windows.Input.ICommand command) =>
        new(card.Task.Title, card.ColColor, command, card, card.ColumnName);

    public IReadOnlyList<BulkChoice> BulkMoveChoices => BulkColumns
        .Select(c => new BulkChoice(c.Name, c.Color, BulkMoveCommand, c)).ToList();
    public IReadOnlyList<BulkChoice> BulkDuplicateChoices => BulkColumns
        .Select(c => new BulkChoice(c.Name, c.Color, BulkDuplicateCommand, c)).ToList();
    public IReadOnlyList<BulkChoice> BulkAddLabelChoices => BulkLabels
        .Select(l => new BulkChoice(l.Name, l.Color, BulkAddLabelCommand, l)).ToList();
    public IReadOnlyList<BulkChoice> BulkRemoveLabelChoices => BulkLabels
        .Select(l => new BulkChoice(l.Name, l.Color, BulkRemoveLabelCommand, l)).ToList();
    public ObservableCollection<BulkChoice> BulkPeopleChoices { get; } = [];

    /// <summary>
    /// Setting `IsSelecting` changes `CanBoardBulk` and the lists built from it, so the notices are
    /// raised on both paths.
    /// </summary>
    [RelayCommand]
    private void ToggleSelecting()
    {
        if (IsSelecting) ClearSelection();
        else IsSelecting = true;
        NotifySelection();
    }

    [RelayCommand]
    private void ClearSelection()
    {
        // Clearing the ids and leaving selection mode go together, so no card stays marked once
        // the mode ends.
        _selected.Clear();
        IsSelecting = false;
        SyncSelection();
    }

    [RelayCommand]
    private void SelectAll()
    {
        IsSelecting = true;
        // Adds the ids from `Tasks`. `SyncSelection` then keeps only those that are also in
        // `_loadedCards`.
        foreach (var card in Tasks) _selected.Add(card.Task.Id);
        SyncSelection();
    }

    private void ToggleCard(TaskCardViewModel card)
    {
        // `Remove` returns false when the id was not there, so one call serves as both the check
        // and the unselect.
        if (!_selected.Remove(card.Task.Id)) _selected.Add(card.Task.Id);
        SyncSelection();
    }

    // A hold enters selection and adds the card; the release that follows
    // must not toggle it off again.
    public void SelectWith(TaskCardViewModel card, bool fromHold = false)
    {
        IsSelecting = true;
        if (fromHold)
        {
            // Records which card was held and when, so `HandleSelectionTap` can ignore the release
            // that follows within two seconds.
            _justHeld = (card.Task.Id, DateTime.UtcNow);
            _selected.Add(card.Task.Id);
            SyncSelection();
            return;
        }
        ToggleCard(card);
    }

    // Enters selection with this card picked; a card already picked leaves
    // the selection as it is.
    public void SelectForMenu(TaskCardViewModel card)
    {
        if (_selected.Contains(card.Task.Id)) return;
        IsSelecting = true;
        _selected.Add(card.Task.Id);
        SyncSelection();
    }

    /// <summary>
    /// Returns true when selection mode took the tap, and false when the mode is off so the caller
    /// handles the tap its own way.
    /// </summary>
    private bool HandleSelectionTap(TaskCardViewModel card)
    {
        if (!IsSelecting) return false;
        // Release follows the hold that just selected this card: don't undo it.
        if (_justHeld is (var id, var at) && id == card.Task.Id
            && DateTime.UtcNow - at < TimeSpan.FromSeconds(2)) { _justHeld = null; return true; }
        ToggleCard(card);
        return true;
    }

    private void SyncSelection()
    {
        // Drop ids that are no longer loaded, then mark each loaded card.
        _selected.IntersectWith(_loadedCards.Select(c => c.Task.Id));
        foreach (var card in _loadedCards)
            card.IsSelected = _selected.Contains(card.Task.Id);
        NotifySelection();
    }

    /// <summary>
    /// Every property whose value is computed from `_selected`, `IsSelecting` or `CanBoardBulk` is
    /// listed here. A new property of that kind must be added or the view will not update it.
    /// </summary>
    private void NotifySelection()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionText));
        OnPropertyChanged(nameof(CanBoardBulk));
        OnPropertyChanged(nameof(BulkColumns));
        OnPropertyChanged(nameof(BulkLabels));
        OnPropertyChanged(nameof(HasBulkLabels));
        OnPropertyChanged(nameof(HasBulkFields));
        OnPropertyChanged(nameof(BulkParentCandidates));
        OnPropertyChanged(nameof(BulkBlockerCandidates));
        OnPropertyChanged(nameof(BulkMoveChoices));
        OnPropertyChanged(nameof(BulkDuplicateChoices));
        OnPropertyChanged(nameof(BulkAddLabelChoices));
        OnPropertyChanged(nameof(BulkRemoveLabelChoices));
    }

    [RelayCommand] private Task BulkCompleteAsync() => ApplyBulkAsync(BulkAction.Complete);
    [RelayCommand] private Task BulkReopenAsync() => ApplyBulkAsync(BulkAction.Reopen);
    [RelayCommand] private Task BulkMoveAsync(Core.Models.BoardColumn column) =>
        ApplyBulkAsync(BulkAction.Move, r => r with { ColumnId = column.Id });
    [RelayCommand] private Task BulkPriorityAsync(TaskPriority? priority) =>
        ApplyBulkAsync(BulkAction.SetPriority, r => r with { Priority = priority });
    [RelayCommand] private Task BulkAddLabelAsync(Core.Models.Label label) =>
        ApplyBulkAsync(BulkAction.AddLabels, r => r with { LabelIds = new[] { label.Id } });
    [RelayCommand] private Task BulkRemoveLabelAsync(Core.Models.Label label) =>
        ApplyBulkAsync(BulkAction.RemoveLabels, r => r with { LabelIds = new[] { label.Id } });
    [RelayCommand] private Task BulkAssignAsync(PersonChoice person) =>
        ApplyBulkAsync(BulkAction.Assign, r => r with { UserId = person.UserId });
    /// <summary>
    /// Uses `SetDue` without setting `DueDate`. `BulkSetDueAsync` does nothing when no date is
    /// picked, so clearing dates only happens through this command.
    /// </summary>
    [RelayCommand] private Task BulkClearDueAsync() => ApplyBulkAsync(BulkAction.SetDue);
    [RelayCommand] private Task BulkSnoozeAsync(Core.Services.SnoozeOption option) =>
        ApplyBulkAsync(BulkAction.SetDue, r => r with
        {
            DueDate = Core.Services.Snooze.Date(option, DateOnly.FromDateTime(DateTime.Now)),
        });
    [RelayCommand] private Task BulkSetDueAsync(DateTime? date) =>
        date is { } day
            ? ApplyBulkAsync(BulkAction.SetDue, r => r with { DueDate = DateOnly.FromDateTime(day) })
            : Task.CompletedTask;
    [RelayCommand] private async Task BulkDuplicateAsync(Core.Models.BoardColumn column) =>
        await ApplyBulkAsync(BulkAction.Duplicate, r => r with { ColumnId = column.Id });
    [RelayCommand] private Task BulkSetParentAsync(TaskCardViewModel parent)
    {
        // Clears the search, so the candidate list is not still filtered the next time it opens.
        BulkTargetQuery = string.Empty;
        return ApplyBulkAsync(BulkAction.SetParent, r => r with { TargetTaskId = parent.Task.Id });
    }
    [RelayCommand] private Task BulkAddBlockerAsync(TaskCardViewModel blocker)
    {
        BulkTargetQuery = string.Empty;
        return ApplyBulkAsync(BulkAction.AddBlocker, r => r with { TargetTaskId = blocker.Task.Id });
    }
    [RelayCommand]
    private async Task BulkArchiveAsync()
    {
        // Nothing is sent unless the user confirms. The third argument is passed as true to
        // `ConfirmAsync`.
        if (!await _dialogService.ConfirmAsync(
                Core.Localization.L.T("Arquivar {0}? Elas continuam em Arquivadas.", SelectionText.ToLowerInvariant()),
                Core.Localization.L.T("Arquivar"), true))
            return;
        await ApplyBulkAsync(BulkAction.Archive);
    }

    [RelayCommand]
    private async Task BulkDeleteAsync()
    {
        if (!await Services.DeleteConfirmation.ConfirmDeleteAsync(
                _dialogService,
                Core.Localization.L.T("Apagar {0} de vez? Elas somem para todos e não dá para desfazer.", SelectionText.ToLowerInvariant()),
                Core.Localization.L.T("Apagar"))) return;
        await ApplyBulkAsync(BulkAction.Delete);
        // After a delete the selection mode ends. Archive keeps the mode on.
        ClearSelection();
    }

    /// <summary>Builds the bulk field editors when the user asks to set
    /// fields rather than on every board load.</summary>
    [RelayCommand]
    private async Task PrepareBulkFieldsAsync()
    {
        // People only matter for a person field; a cached list is used at
        // once and refreshed behind it.
        IReadOnlyList<PersonChoice> people = Array.Empty<PersonChoice>();
        // People are only fetched when at least one loaded field is a person field.
        if (_loadedFields.Any(f => f.Type == Core.Models.FieldType.Person))
        {
            if (CachedBoardPeople() is { } cached)
            {
                people = cached;
                // The refresh result is thrown away here. These editors use the cached list, and
                // the refresh only updates whatever the client caches.
                _ = BoardPeopleAsync();
            }
            else
                people = await BoardPeopleAsync();
        }
        BulkFieldEditors.Clear();
        foreach (var field in _loadedFields)
            BulkFieldEditors.Add(FieldEditor.Create(field, null, people));
    }

    [RelayCommand]
    private Task ApplyBulkFieldsAsync()
    {
        // Only editors the user actually filled in are sent, numbers kept as invariant text. If none
        // were filled in, or one holds text that is not a number, no request is made.
        var values = new Dictionary<Guid, string>();
        foreach (var editor in BulkFieldEditors.Where(e => e.Value is not null))
        {
            if (!editor.TryKept(out var kept))
                return _dialogService.AlertAsync(Core.Localization.L.T("{0} precisa ser um número.", editor.Field.Name));
            values[editor.Field.Id] = kept;
        }
        return values.Count == 0
            ? Task.CompletedTask
            : ApplyBulkAsync(BulkAction.SetFields, r => r with { FieldValues = values });
    }

    [RelayCommand]
    private async Task PrepareBulkPeopleAsync()
    {
        // Local first: a cached board lists Quem straight away, no spinner.
        FillBulkPeople(CachedBoardPeople() ?? []);
        var board = SelectedBoard;
        // The board is captured before the await, so a late answer for a board the user has since
        // left is discarded.
        if (await TryBoardPeopleAsync() is { } fresh && board == SelectedBoard)
            FillBulkPeople(fresh);
    }

    private void FillBulkPeople(IReadOnlyList<PersonChoice> people)
    {
        // A first "nobody" entry with a null user id lets the bulk assign command clear the
        // assignee.
        var choices = new List<PersonChoice> { new(null, Core.Localization.L.T("Ninguém")) };
        choices.AddRange(people);
        // Rebuild only when the list of people actually changed.
        if (BulkPeopleChoices.Select(c => c.Parameter).SequenceEqual(choices)) return;
        BulkPeopleChoices.Clear();
        foreach (var person in choices)
            BulkPeopleChoices.Add(new(person.Name, null, BulkAssignCommand, person));
    }

    /// <summary>
    /// Reads the client's stored people list for the selected board without going to the network.
    /// Returns null when there is no board id or nothing is stored.
    /// </summary>
    private IReadOnlyList<PersonChoice>? CachedBoardPeople() =>
        SelectedBoard?.BoardId is { } boardId && _apiClient.BoardPeople(boardId) is { } people
            ? people.Select(p => new PersonChoice(p.UserId, p.Name)).ToList()
            : null;

    private async Task<IReadOnlyList<PersonChoice>> BoardPeopleAsync() =>
        await TryBoardPeopleAsync() ?? [];

    private async Task<IReadOnlyList<PersonChoice>?> TryBoardPeopleAsync()
    {
        try
        {
            // With no board id, for example on the all-boards view, the result is an empty list
            // rather than null, so callers show only the "nobody" entry.
            return SelectedBoard?.BoardId is not { } boardId ? []
                : (await _peopleService.GetBoardPeopleAsync(boardId)).Select(p => new PersonChoice(p.UserId, p.Name)).ToList();
        }
        catch (Exception ex) when (Services.ErrorReporter.IsUserFacing(ex))
        {
            return null;   // callers keep what they already show
        }
    }

    private async Task ApplyBulkAsync(BulkAction action, Func<Core.Services.BulkTaskRequest, Core.Services.BulkTaskRequest>? configure = null)
    {
        // Returns early on an empty selection and while another bulk request is still running, so
        // two requests never overlap.
        if (_selected.Count == 0 || IsApplyingBulk)
            return;

        // Copies the ids into the request now, so later selection changes do not alter what is
        // sent.
        var request = new Core.Services.BulkTaskRequest([.. _selected], action);
        if (configure is not null)
            request = configure(request);
        // Leaving cards drop out at once; bumping the load version keeps a
        // load already in flight from bringing them back.
        if (action == BulkAction.Delete || (action == BulkAction.Archive && SelectedFilter != TaskListFilter.Archived))
        {
            _loadVersion++;
            var leaving = request.TaskIds.ToHashSet();
            // The search is only applied again when at least one card was actually removed.
            if (_loadedCards.RemoveAll(c => leaving.Contains(c.Task.Id)) > 0)
                ApplySearch();
        }

        IsApplyingBulk = true;
        Core.Services.BulkResult result;
        try
        {
            result = await _bulkTaskService.ApplyAsync(request);
        }
        catch (Exception ex) when (Services.ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            IsApplyingBulk = false;
            // The server kept every card, so reload to bring back any dropped above.
            await LoadTasksAsync();
            return;
        }
        finally
        {
            IsApplyingBulk = false;
        }
        // Reload even when some failed: the grid is server state, and the tiles
        // this bulk removed would otherwise stay visibly missing until a refresh.
        await LoadTasksAsync();

        // Reports partial failures after the reload. For example, 3 successes and 2 failures give
        // "3 de 5" followed by two bullet lines, each prefixed with the task title when it has
        // one.
        if (result.Failures.Count > 0)
            await _dialogService.AlertAsync(
                result.Succeeded == 0
                    ? Core.Localization.L.T("Nenhuma tarefa mudou.")
                    : Core.Localization.L.T("{0} de {1} tarefas mudaram. As outras ficaram como estavam:", result.Succeeded, result.Succeeded + result.Failures.Count),
                string.Join("\n", result.Failures.Select(f =>
                    "• " + (f.Title.Length > 0 ? f.Title + ": " : "") + f.Message)));
    }

    // ────────────────────────────────────────────────── Action snackbar ────────

    public bool HasNotice => Notice is not null;

    /// <summary>Shows a transient message with an optional action; it hides
    /// itself after <see cref="NoticeDuration"/>.</summary>
    public void ShowNotice(string message, string? actionText = null, Func<Task>? action = null)
    {
        // A new notice replaces the current one at once.
        Notice = new(message, actionText, action);
        // The timer is created on the first notice and reused afterwards.
        if (_noticeTimer is null)
        {
            _noticeTimer = new() { Interval = NoticeDuration };
            _noticeTimer.Tick += (_, _) => DismissNotice();
        }
        // Stopping and starting again restarts the countdown, so each new notice gets the full
        // `NoticeDuration`.
        _noticeTimer.Stop();
        _noticeTimer.Start();
    }

    [RelayCommand]
    private void DismissNotice()
    {
        _noticeTimer?.Stop();
        Notice = null;
    }

    [RelayCommand]
    private async Task RunNoticeActionAsync()
    {
        // The action is read before `DismissNotice` sets `Notice` to null. After that it could no
        // longer be reached.
        var action = Notice?.Action;
        DismissNotice();
        if (action is not null)
            await action();
    }

    // ────────────────────────────────────────── Pull-to-refresh, swipe ──────────

    /// <summary>Refreshes tasks and unread state together; what pull-to-refresh wants.</summary>
    public async Task PullRefreshAsync()
    {
        // Tasks are refreshed first and unread state second, one after the other.
        await RefreshTasksAsync();
        await RefreshUnreadAsync();
    }

    /// <summary>
    /// A card can be swiped only outside selection mode, only when it is not deleted, and only when
    /// it is on a board or owned by the current user. A real board entry with the same `BoardId`
    /// must also allow creating tasks. A task with a null `BoardId` passes only if such an entry
    /// also has a null `BoardId`.
    /// </summary>
    public bool CanSwipe(TaskCardViewModel card) =>
        !IsSelecting && card.Task.DeletedAt is null
        && (card.Task.BoardId is not null || card.Task.OwnerUserId == _currentUserId)
        && Boards.Any(b => !b.IsAllBoards && b.BoardId == card.Task.BoardId && b.CanCreateTasks);
}
