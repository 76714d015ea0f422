/*
 * The main screen's other views and its search. The visible cards (those that pass the search
 * box and the chosen filters of TaskSearchViewModel) go to the list, sorted by ListSortState and
 * with the extra columns chosen, to the calendar by due date and to the timeline by start and due
 * date. The dashboard shows the selected board's figures: a board's come from the server
 * (IStatsService), archived tasks counted; without them, and for all boards, My Day and the
 * shared tasks, LoadDashboardAsync works them out from the tasks.
 */
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Common;
using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class MainViewModel
{
    /// <summary>The search box and the filters.</summary>
    public TaskSearchViewModel Search { get; }

    public CalendarViewModel Calendar { get; } = new();

    public TimelineViewModel Timeline { get; } = new();

    /// <summary>The visible cards in the list's order.</summary>
    public IReadOnlyList<TaskCardViewModel> ListTasks { get; private set; } = [];

    /// <summary>The list's optional columns, each on or off; PrepareListColumns fills them.</summary>
    public IReadOnlyList<ListColumnChoice> ListColumnChoices { get; private set; } = [];

    public bool IsList => ViewMode == ViewMode.List;

    public bool IsCalendar => ViewMode == ViewMode.Calendar;

    public bool IsTimeline => ViewMode == ViewMode.Timeline;

    public bool IsDashboard => ViewMode == ViewMode.Dashboard;

    partial void OnViewModeChanged(ViewMode value)
    {
        if (value == ViewMode.Dashboard) _ = ShowDashboardAsync();
    }

    /// <summary>
    /// The filter options of what is loaded: the labels, people, fields and columns, where several
    /// boards meet grouped by board.
    /// </summary>
    private void SetSearchOptions(BoardOption board) =>
        Search.SetOptions(board.Scope, _loadedLabels.Values, _loadedCards, _currentUserId, _loadedFields, _loadedColumns,
            board.IsAllBoards ? Boards.Where(b => !b.IsAllBoards).Select(b => (b.BoardId, b.Name)).ToList() : null);

    /// <summary>
    /// Whether a card passes: every term in its text or in its comments, and within each kind of
    /// filter chosen one of the chosen values (for fields, one per field).
    /// </summary>
    private static bool Passes(TaskCardViewModel card, TaskFilterCriteria criteria, IReadOnlyDictionary<string, HashSet<Guid>> commentHits)
    {
        var task = card.Task;
        return criteria.Terms.All(term => card.SearchText.Contains(term)
                   || (commentHits.TryGetValue(term, out var ids) && ids.Contains(task.Id)))
            && (criteria.LabelIds.Count == 0 || task.LabelIds.Any(criteria.LabelIds.Contains))
            && (criteria.PeopleIds.Count == 0 || task.People.Any(p => !p.ViaBoard && criteria.PeopleIds.Contains(p.UserId)))
            && (criteria.Priorities.Count == 0 || criteria.Priorities.Contains(task.Priority))
            && criteria.Fields.All(field => field.Any(f => task.FieldValues.GetValueOrDefault(f.FieldId) == f.Value))
            && (criteria.ColumnIds is not { Count: > 0 } columns || columns.Contains(task.ColumnId))
            && (criteria.Due.Count == 0 || criteria.Due.Any(due => due switch
            {
                DueFilter.Overdue => !card.IsDone && task.DueDate < criteria.Today,
                DueFilter.Today => task.DueDate == criteria.Today,
                DueFilter.Next7Days => task.DueDate >= criteria.Today && task.DueDate <= criteria.Today.AddDays(7),
                _ => task.DueDate is null,
            }))
            && (criteria.Status.Count == 0 || criteria.Status.Contains(card.IsDone))
            && (criteria.Assignees.Count == 0 || criteria.Assignees.Contains(task.AssignedToUserId));
    }

    /// <summary>The visible cards to the list, the calendar and the timeline.</summary>
    private void ShowInViews()
    {
        ShowList();
        Calendar.SetCards(Tasks);
        Timeline.Remember(Tasks);
    }

    /// <summary>The list's rows, with their extra cells, in the chosen order.</summary>
    private void ShowList()
    {
        FillListColumns(Tasks);
        ListTasks = ListSort.Apply(Tasks, TaskTitle);
        OnPropertyChanged(nameof(ListTasks));
    }

    /// <summary>A tap on a list header: sorts by it, or reverses the order when it already sorts.</summary>
    [RelayCommand]
    private void SelectSort(ListSortKey key)
    {
        ListSort.Toggle(key);
        ShowList();
    }

    /// <summary>A tap on an extra column's header.</summary>
    [RelayCommand]
    private void SortByExtra(ListColumnHeader header)
    {
        ListSort.Toggle(ListSortKey.Extra, header.Option);
        ShowList();
    }

    /// <summary>The optional columns, those of the loaded boards' fields after the fixed ones.</summary>
    [RelayCommand]
    private void PrepareListColumns()
    {
        ListColumnChoices = ListColumnOption.Fixed
            .Concat(_loadedFields.Select(ListColumnOption.ForField))
            .DistinctBy(o => o.Id)
            .Select(o => new ListColumnChoice(o, _listExtra.Any(e => e.Id == o.Id), OnListColumnChosen))
            .ToList();
        OnPropertyChanged(nameof(ListColumnChoices));
    }

    /// <summary>A column turned on joins the list at its end; one turned off leaves, and so does sorting by it.</summary>
    private void OnListColumnChosen(ListColumnChoice choice)
    {
        _listExtra.RemoveAll(o => o.Id == choice.Option.Id);
        if (choice.IsSelected) _listExtra.Add(choice.Option);
        else ListSort.Forget(choice.Option);
        ShowList();
    }

    /// <summary>The selected board's dashboard.</summary>
    private async Task ShowDashboardAsync()
    {
        if (SelectedBoard is not { } board) return;
        if (board.IsAllBoards || !Dashboard.IncludeArchived)
        {
            await LoadDashboardAsync(board.Scope);
            return;
        }
        try
        {
            var stats = await _stats.GetAsync(board.Scope, Today);
            if (board == SelectedBoard) Dashboard.Show(stats, false, null);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            if (ex is ServerUnavailableException offline) _status.ReportOffline(offline);
            Error = ex.Message;
        }
    }
}
