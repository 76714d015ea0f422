/*
 * Turns the search box text and the selected toolbar options into a TaskFilterCriteria, and keeps
 * the option lists in step with the loaded data. SetOptions rebuilds the label, person, column,
 * assignee and field lists from the current tasks through Replace, which carries selections over
 * by key; the priority, due and status lists are fixed at construction. A selection change reaches
 * Rebuild through OnOptionChanged unless _batching is set. Typing reaches Rebuild after a short
 * debounce, and a second, longer debounce runs the comment search. Rebuild and a fresh comment
 * result both raise Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Common;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

/// <summary>
/// Toolbar state for search and filtering. Pure UI state: filtering is a predicate, never a data
/// operation. Filters combine with AND across kinds and OR within a kind.
/// </summary>
public partial class TaskSearchViewModel : ObservableObject
{
    /// <summary>
    /// Typing settles for 120 ms before the criteria are rebuilt, and for 300 ms before the slower
    /// comment search starts.
    /// </summary>
    static readonly TimeSpan TypingDelay = TimeSpan.FromMilliseconds(120);
    static readonly TimeSpan CommentSearchDelay = TimeSpan.FromMilliseconds(300);
    /// <summary>
    /// Public group names so views can tell which list an option belongs to.
    /// </summary>
    public const string LabelGroup = "label";
    public const string PersonGroup = "person";
    public const string PriorityGroup = "priority";
    /// <summary>
    /// Kept apart from the TaskPriority member names so Rebuild can map it to a null priority.
    /// </summary>
    const string NoPriorityKey = "None";
    public const string FieldGroup = "field";
    public const string ColumnGroup = "column";
    public const string DueGroup = "due";
    public const string StatusGroup = "status";
    public const string AssigneeGroup = "assignee";
    const string NoAssigneeKey = "none";

    readonly ITaskQueries _queries;
    readonly DispatcherTimer _typingTimer;
    readonly DispatcherTimer _commentTimer;
    /// <summary>
    /// Scope of the last SetOptions call, used by the comment search and to notice when the scope
    /// changes.
    /// </summary>
    TaskScope _scope;
    /// <summary>
    /// Bumped by every comment search. A result is applied only if no newer search has started
    /// since.
    /// </summary>
    int _commentVersion;
    /// <summary>
    /// While true, option changes do not trigger Rebuild, so a bulk update costs one rebuild
    /// instead of one per option.
    /// </summary>
    bool _batching;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasQuery))]
    string _query = string.Empty;

    public ObservableCollection<FilterOption> Labels { get; } = new();
    public ObservableCollection<FilterOption> People { get; } = new();
    public ObservableCollection<FilterOption> Columns { get; } = new();
    public ObservableCollection<FilterOption> Assignees { get; } = new();

    /// <summary>Columns grouped by board, each carrying its columns, for section-aware filter lists.</summary>
    public ObservableCollection<FilterSection> ColumnSections { get; } = new();
    public ObservableCollection<FilterOption> FieldOptions { get; } = new();

    public ObservableCollection<FilterOption> Priorities { get; }
    public ObservableCollection<FilterOption> Due { get; }
    public ObservableCollection<FilterOption> Status { get; }
    public ObservableCollection<FilterOption> Active { get; } = new();

    /// <summary>
    /// Replaced as a whole by Rebuild, never mutated in place.
    /// </summary>
    public TaskFilterCriteria Criteria { get; private set; } = TaskFilterCriteria.None;

    /// <summary>Task ids per search term whose comments (or attachment names) contain it.</summary>
    public IReadOnlyDictionary<string, HashSet<Guid>> CommentHits { get; private set; } =
        new Dictionary<string, HashSet<Guid>>();

    public TaskSearchViewModel(ITaskQueries queries)
    {
        _queries = queries;
        _typingTimer = new DispatcherTimer { Interval = TypingDelay };
        // Each tick stops its own timer, so both timers fire once per restart and act as one-shot
        // debounces.
        _typingTimer.Tick += (_, _) =>
        {
            _typingTimer.Stop();
            Rebuild();
        };
        _commentTimer = new DispatcherTimer { Interval = CommentSearchDelay };
        _commentTimer.Tick += async (_, _) =>
        {
            _commentTimer.Stop();
            await SearchCommentsAsync();
        };

        // Keys are enum member names, so Enum.Parse in Rebuild gets back the same values.
        Priorities =
        [
            new FilterOption(PriorityGroup, nameof(TaskPriority.High), L.T("Alta"), null, OnOptionChanged),
            new FilterOption(PriorityGroup, nameof(TaskPriority.Medium), L.T("Média"), null, OnOptionChanged),
            new FilterOption(PriorityGroup, nameof(TaskPriority.Low), L.T("Baixa"), null, OnOptionChanged),
            new FilterOption(PriorityGroup, NoPriorityKey, L.T("Sem prioridade"), null, OnOptionChanged)
        ];
        Due =
        [
            new FilterOption(DueGroup, nameof(DueFilter.Overdue), L.T("Atrasadas"), null, OnOptionChanged),
            new FilterOption(DueGroup, nameof(DueFilter.Today), L.T("Para hoje"), null, OnOptionChanged),
            new FilterOption(DueGroup, nameof(DueFilter.Next7Days), L.T("Próximos 7 dias"), null, OnOptionChanged),
            new FilterOption(DueGroup, nameof(DueFilter.NoDate), L.T("Sem prazo"), null, OnOptionChanged)
        ];
        Status =
        [
            new FilterOption(StatusGroup, "open", L.T("Abertas"), null, OnOptionChanged),
            new FilterOption(StatusGroup, "done", L.T("Concluídas"), null, OnOptionChanged)
        ];
    }

    /// <summary>Raised whenever the criteria change.</summary>
    public event Action? Changed;

    public bool HasQuery => !string.IsNullOrWhiteSpace(Query);

    /// <summary>
    /// Returns a new empty set when no column filter is present, so callers never receive null.
    /// </summary>
    public IReadOnlySet<Guid> SelectedColumnIds => Criteria.ColumnIds ?? new HashSet<Guid>();

    /// <summary>
    /// Assignees always holds the appended "no assignee" row after SetOptions, so HasAssignees is
    /// true from then on.
    /// </summary>
    public bool HasColumns => Columns.Count > 0;
    public bool HasAssignees => Assignees.Count > 0;
    public bool HasLabels => Labels.Count > 0;
    public bool HasPeople => People.Count > 0;
    public bool HasFieldOptions => FieldOptions.Count > 0;
    public int ActiveCount => Active.Count;
    public bool HasActiveFilters => Active.Count > 0;
    public string FilterButtonText =>
        Active.Count > 0 ? L.T("Filtros · {0}", Active.Count) : L.T("Filtros");
    /// <summary>
    /// Counts the typed terms as well as the chips, so the search is active with text alone.
    /// </summary>
    public bool IsActive => Criteria.Terms.Count > 0 || HasActiveFilters;

    partial void OnQueryChanged(string value)
    {
        // Restarting both timers on every keystroke delays each action until typing pauses.
        _typingTimer.Stop();
        _typingTimer.Start();
        _commentTimer.Stop();
        _commentTimer.Start();
    }

    /// <summary>
    /// Regroups the column filters by board, in dashboard order, with columns shared by several
    /// boards last; each section is named by its boards' titles.
    /// </summary>
    void FillColumnSections(List<BoardColumn> columns, IReadOnlyList<(Guid? BoardId, string Title)>? boards)
    {
        ColumnSections.Clear();
        if (Columns.Count == 0)
        {
            return;
        }
        if (boards is null)
        {
            ColumnSections.Add(new FilterSection(null, [.. Columns]));
            return;
        }

        // Position of a board in the given order. Unknown boards rank after all listed ones
        // (boards.Count).
        int Rank(Guid? boardId)
        {
            for (var i = 0; i < boards.Count; i++)
            {
                if (boards[i].BoardId == boardId)
                {
                    return i;
                }
            }
            return boards.Count;
        }
        // For each column option, collects the distinct boards its column ids belong to, ordered
        // by Rank. Options with the same board list share a section, keyed by the joined ids.
        // Sections tied to zero or one board come before shared ones, then sort by their first
        // board's rank, with a board-less list last. For example, "Done" found on boards ranked 0
        // and 1 gets the key "A|B" and sorts after every single-board section.
        var byBoard = Columns
            .Select(option => (Option: option,
                Ids: columns.Where(c => option.Ids.Contains(c.Id)).Select(c => c.BoardId).Distinct()
                    .OrderBy(Rank).ToList()))
            .GroupBy(o => string.Join("|", o.Ids))
            .Select(g => (Ids: g.First().Ids, Options: g.Select(o => o.Option).ToList()))
            .OrderBy(s => s.Ids.Count > 1).ThenBy(s => s.Ids.Count == 0 ? int.MaxValue : Rank(s.Ids[0]))
            .ThenBy(s => s.Ids.Count);
        foreach (var section in byBoard)
        {
            // A board id missing from boards yields the default tuple with a null Title, shown as
            // "?".
            var title = string.Join(" + ", section.Ids.Select(id =>
                boards.FirstOrDefault(b => b.BoardId == id).Title ?? "?"));
            ColumnSections.Add(new FilterSection(title, section.Options));
        }
    }

    /// <summary>
    /// Repopulates the option lists from the loaded data, preserving the selection where the option
    /// still exists. The people and assignee rows come from <paramref name="cards"/>' tasks.
    /// </summary>
    public void SetOptions(TaskScope scope, IEnumerable<Label> labels, IEnumerable<TaskCardViewModel> cards,
        Guid currentUserId, IEnumerable<BoardField>? fields = null,
        IEnumerable<BoardColumn>? columns = null,
        IReadOnlyList<(Guid? BoardId, string Title)>? boards = null)
    {
        // Materialised once because the cards are enumerated twice below.
        var cardModels = cards.ToList();
        var scopeChanged = scope != _scope;
        _scope = scope;
        _batching = true;
        try
        {
            // Labels with the same normalised name from different boards merge into one option.
            // Its Key is the normalised name and its Ids hold every matching label id, so
            // selecting it matches any of them.
            Replace(Labels, labels
                .GroupBy(l => TaskSearch.Normalize(l.Name))
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g =>
                {
                    var option = new FilterOption(LabelGroup, g.Key, g.First().Name, g.First().Color, OnOptionChanged);
                    option.Ids.UnionWith(g.Select(l => l.Id));
                    return option;
                }));
            // Task-level members only: board members ride along on every card, so listing them
            // would turn "assigned to" into "visible to".
            var taskPeople = cardModels
                .SelectMany(c => c.Task.People.Where(p => !p.ViaBoard))
                .DistinctBy(p => p.UserId)
                .OrderBy(p => p.UserId != currentUserId)
                .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase);
            Replace(People, 
                taskPeople.Select(p => new
                    FilterOption(PersonGroup, p.UserId.ToString(), p.UserId == currentUserId ? L.T("Eu") : p.Name,
                        null, OnOptionChanged)));
            // Columns are kept only when their board is in boards; a null BoardId matches a null
            // board entry. Same-named columns merge as labels do, in first-seen order.
            Replace(Columns, (columns ?? []).Where(c => boards is null ||
                    boards.Any(b => (b.BoardId is null && c.BoardId is null) || b.BoardId == c.BoardId))
                .GroupBy(c => TaskSearch.Normalize(c.Name))
                .Select(g =>
                {
                    var option = new FilterOption(ColumnGroup, g.Key, g.First().Name,
                        g.First().Color, OnOptionChanged);
                    option.Ids.UnionWith(g.Select(c => c.Id));
                    return option;
                }));
            // Gets the same board-filtered columns as the Columns list, so the section lookup
            // covers every option id.
            FillColumnSections(
                (columns ?? []).Where(c => boards is null ||
                    boards.Any(b => (b.BoardId is null && c.BoardId is null) || b.BoardId == c.BoardId)).ToList(),
                boards);
            // An assignee is listed only when the task's People include the assigned user.
            // Otherwise FirstOrDefault yields null and OfType drops it.
            var candidates = cardModels.Select(c => c.Task)
                .Where(t => t.AssignedToUserId.HasValue)
                .Select(t => t.People.FirstOrDefault(p => p.UserId == t.AssignedToUserId))
                .OfType<PersonSummary>()
                .DistinctBy(p => p.UserId)
                .OrderBy(p => p.UserId != currentUserId)
                .ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase);
            var assignees = candidates.Select(p =>
                    new FilterOption(AssigneeGroup, p.UserId.ToString(), p.UserId == currentUserId ? L.T("Eu") : p.Name,
                        null, OnOptionChanged))
                .Append(new FilterOption(AssigneeGroup, NoAssigneeKey, L.T("Sem responsável"), null, OnOptionChanged));
            Replace(Assignees, assignees);
            // A dropdown field gives one option per choice, valued by the choice id. A checkbox
            // field gives a single "true" option, and other field types give none. Options with
            // the same normalised text merge, and FieldKey, the normalised field name, lets
            // same-named fields on several boards act as one condition.
            var fieldOptions = (fields ?? [])
                .SelectMany(f => f.Type == FieldType.Select
                    ? f.Options.Select(o => (Field: f, Text: f.Name + ": " + o.Name, o.Color, Value: o.Id.ToString()))
                    : f.Type == FieldType.Checkbox ? [(Field: f, Text: f.Name + " ✓", Color: (string?)null, Value: "true")]
                    : [])
                .GroupBy(o => TaskSearch.Normalize(o.Text))
                .Select(g =>
                {
                    var option = new FilterOption(FieldGroup, g.Key, g.First().Text, g.First().Color, OnOptionChanged)
                    {
                        FieldKey = TaskSearch.Normalize(g.First().Field.Name)
                    };
                    option.FieldValues.UnionWith(g.Select(o => (o.Field.Id, o.Value)));
                    return option;
                });
            Replace(FieldOptions, fieldOptions);
        }
        finally
        {
            _batching = false;
        }

        // The Has* flags are raised after the batch, once the lists hold their final contents.
        OnPropertyChanged(nameof(HasLabels));
        OnPropertyChanged(nameof(HasPeople));
        OnPropertyChanged(nameof(HasFieldOptions));
        OnPropertyChanged(nameof(HasColumns));
        OnPropertyChanged(nameof(HasAssignees));
        // Refreshes Criteria and Active for the new options but does not raise Changed.
        Rebuild(notify: false);
        // With terms present, the comment search is rerun against the new scope and data without
        // waiting. Without terms, stale hits are dropped only when the scope moved.
        if (Criteria.Terms.Count > 0)
        {
            _ = SearchCommentsAsync();
        }
        else if (scopeChanged)
        {
            CommentHits = new Dictionary<string, HashSet<Guid>>();
        }
    }

    /// <summary>
    /// Brings <paramref name="target"/> to exactly the given options, keeping the selection and the
    /// observers of the untouched items attached. Rebuilding the collection would recycle every
    /// row's controls (a chip's died mid-press).
    /// </summary>
    static void Replace(ObservableCollection<FilterOption> target, IEnumerable<FilterOption> options)
    {
        // Taken before syncing, so a new row whose key matches a previously selected row starts
        // selected.
        var selected = target.Where(o => o.IsSelected).Select(o => o.Key).ToHashSet();
        CollectionSync.SyncBy(target, options, o => o.Key, o => o.Key, option =>
        {
            // New rows keep the selection of the rows they replace.
            option.IsSelected = selected.Contains(option.Key);
            return option;
        }, (old, option) =>
        {
            // The existing row absorbs the new Ids and FieldValues only when its Name, Color and
            // FieldKey match. Otherwise the callback returns false without touching it.
            if (old.Name != option.Name || old.Color != option.Color || old.FieldKey != option.FieldKey)
            {
                return false;
            }

            old.Ids.Clear();
            old.Ids.UnionWith(option.Ids);
            old.FieldValues.Clear();
            old.FieldValues.UnionWith(option.FieldValues);
            return true;
        });
    }

    void OnOptionChanged()
    {
        if (!_batching)
        {
            Rebuild();
        }
    }

    void Rebuild(bool notify = true)
    {
        // Active follows this concatenation order: columns, status, due, assignees, labels,
        // people, priorities, then fields.
        var selected = AllOptions().Where(o => o.IsSelected).ToList();
        // Labels and columns contribute the ids of every merged entity. The "no priority" and "no
        // assignee" keys become null. Status maps "done" to true and "open" to false, so selecting
        // both gives {false, true}. Today's date comes from the local clock.
        Criteria = new TaskFilterCriteria(
            TaskSearch.Terms(Query),
            Labels.Where(o => o.IsSelected).SelectMany(o => o.Ids).ToHashSet(),
            People.Where(o => o.IsSelected).Select(o => Guid.Parse(o.Key)).ToHashSet(),
            Priorities.Where(o => o.IsSelected)
                .Select(o => o.Key == NoPriorityKey
                    ? (TaskPriority?)null : Enum.Parse<TaskPriority>(o.Key))
                .ToHashSet(),
            // One condition per field (any of its values), AND across fields.
            FieldOptions.Where(o => o.IsSelected).GroupBy(o => o.FieldKey)
                .Select(g => (IReadOnlySet<(Guid FieldId, string Value)>)g
                    .SelectMany(o => o.FieldValues).ToHashSet())
                .ToList(),
            Columns.Where(o => o.IsSelected).SelectMany(o => o.Ids).ToHashSet(),
            Due.Where(o => o.IsSelected).Select(o => Enum.Parse<DueFilter>(o.Key)).ToHashSet(),
            Status.Where(o => o.IsSelected).Select(o => o.Key == "done").ToHashSet(),
            Assignees.Where(o => o.IsSelected)
                .Select(o => o.Key == NoAssigneeKey ? (Guid?)null : Guid.Parse(o.Key)).ToHashSet(),
            DateOnly.FromDateTime(DateTime.Now));

        // Active is rewritten only when the selection really differs, so bound chips are not
        // recreated on every rebuild.
        if (!selected.SequenceEqual(Active))
        {
            Active.Clear();
            foreach (var option in selected)
            {
                Active.Add(option);
            }
        }

        OnPropertyChanged(nameof(ActiveCount));
        OnPropertyChanged(nameof(HasActiveFilters));
        OnPropertyChanged(nameof(FilterButtonText));
        OnPropertyChanged(nameof(IsActive));
        if (notify)
        {
            Changed?.Invoke();
        }
    }

    IEnumerable<FilterOption> AllOptions() =>
        Columns.Concat(Status).Concat(Due).Concat(Assignees).Concat(Labels).Concat(People).Concat(Priorities).Concat(FieldOptions);

    async Task SearchCommentsAsync()
    {
        // Query is captured before the await, and the version is checked after it, so a slow reply
        // for older text cannot overwrite a newer result.
        var version = ++_commentVersion;
        var query = Query;
        if (TaskSearch.Terms(query).Count == 0)
        {
            // Clearing hits for an empty query does not raise Changed.
            CommentHits = new Dictionary<string, HashSet<Guid>>();
            return;
        }

        try
        {
            // The scope is read when the search starts. A later SetOptions with terms starts its
            // own search, which supersedes this one through the version check.
            var hits = await _queries.SearchCommentsAsync(_scope, query);
            if (version == _commentVersion)
            {
                CommentHits = hits;
                Changed?.Invoke();
            }
        }
        catch (Exception) { /* search is best-effort */ }
    }

    [RelayCommand]
    void ClearQuery()
    {
        // Setting Query restarts both timers. Stopping the typing timer and rebuilding here
        // applies the change at once. The comment timer still fires and clears the hits, because
        // the query then has no terms.
        Query = string.Empty;
        _typingTimer.Stop();
        Rebuild();
    }

    /// <summary>
    /// No explicit Rebuild here: deselecting goes through the OnOptionChanged callback the option
    /// was built with.
    /// </summary>
    [RelayCommand]
    void RemoveFilter(FilterOption option) => option.IsSelected = false;

    [RelayCommand]
    void ClearFilters()
    {
        // Batching turns N deselections into a single Rebuild below.
        _batching = true;
        try
        {
            foreach (var option in AllOptions())
            {
                option.IsSelected = false;
            }
        }
        finally
        {
            _batching = false;
        }
        Rebuild();
    }

    [RelayCommand]
    void ClearAll()
    {
        // The typing timer is stopped because the Rebuild inside ClearFilters already covers the
        // empty query.
        Query = string.Empty;
        _typingTimer.Stop();
        ClearFilters();
    }
}
