/*
 * Holds the view state for one board column: its task cards, a header count read against an
 * optional WIP limit, a summed value total, and the temporary state of the add-task box and the
 * settings menu. Update is the single entry point for fresh data: it sets Column, brings Tasks in
 * line, recomputes Total and raises the count-derived notifications. Each edit command checks its
 * input locally, then passes a mutation delegate through Change to Editor, along with this column.
 * The class never applies an edit to Column itself, and without an Editor, edits and task creation
 * do nothing.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

/// <summary>One column on the board: its header data and the tasks shown in it.</summary>
public partial class BoardColumnViewModel : ObservableObject
{
    /// <summary>
    /// Assigned through Update in the constructor, so it is non-null once construction ends.
    /// </summary>
    [ObservableProperty] private BoardColumn _column = null!;
    /// <summary>
    /// Null means no card shows a value field.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasTotal))] private string? _total;
    [ObservableProperty] private bool _canAdd;
    [ObservableProperty] private bool _canEdit;
    [ObservableProperty] private bool _canMoveLeft;
    [ObservableProperty] private bool _canMoveRight;

    [ObservableProperty] private bool _isAdding;
    [ObservableProperty] private string _newTitle = string.Empty;
    /// <summary>
    /// Guards against a second create starting while one is still awaited.
    /// </summary>
    [ObservableProperty] private bool _isCreating;
    [ObservableProperty] private string _renameText = string.Empty;
    [ObservableProperty] private string _limitText = string.Empty;

    public ObservableCollection<TaskCardViewModel> Tasks { get; } = [];

    /// <summary>
    /// The choice objects live as long as this view model, so MarkChoices can flip IsSelected on
    /// them in place.
    /// </summary>
    public IReadOnlyList<ColumnKindChoice> KindChoices { get; } = ColumnKindOption.All.Select(o => new ColumnKindChoice(o)).ToList();
    public IReadOnlyList<ColumnColorChoice> ColorChoices { get; } = ColorPalette.Colors.Select(c => new ColumnColorChoice(c)).ToList();

    public BoardColumnViewModel(BoardColumn column, IReadOnlyList<TaskCardViewModel> tasks)
    {
        Update(column, tasks);
    }

    /// <summary>Number of tasks currently shown in the column.</summary>
    public int Count => Tasks.Count;

    /// <summary>
    /// Count and the properties below it are computed, so only NotifyCount announces their changes.
    /// </summary>
    public bool IsEmpty => Tasks.Count == 0;

    /// <summary>Header count read against the limit when one is set ("2/3").</summary>
    public string CountText => Column.MaxTasks is { } limit
        ? $"{Count}/{limit}"
        : Count.ToString(CultureInfo.CurrentCulture);

    /// <summary>True when the column has more tasks than its WIP limit allows.</summary>
    public bool IsOverLimit => Column.MaxTasks is { } limit && Count > limit;

    /// <summary>True when the column is exactly at its WIP limit, so adding one more would break it.</summary>
    public bool IsAtLimit => Column.MaxTasks is { } limit && Count == limit;

    /// <summary>True when the column has a sum to show on its header.</summary>
    public bool HasTotal => Total is not null;

    /// <summary>The editing actions, set by the board screen after construction.</summary>
    public IColumnEditor? Editor { get; set; }

    /// <summary>
    /// The generated setter skips this hook when the same instance is assigned again, which is why
    /// Update also calls NotifyCount directly.
    /// </summary>
    partial void OnColumnChanged(BoardColumn value)
    {
        MarkChoices(value.Kind, value.Color);
        NotifyCount();
    }

    /// <summary>
    /// Must run after any change to Tasks or to Column.MaxTasks, or the header count and limit
    /// flags go stale.
    /// </summary>
    private void NotifyCount()
    {
        OnPropertyChanged(nameof(Count));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged("HasLimit");
        OnPropertyChanged(nameof(CountText));
        OnPropertyChanged(nameof(IsOverLimit));
        OnPropertyChanged(nameof(IsAtLimit));
    }

    /// <summary>Marks the current kind and colour as selected in the menu.</summary>
    private void MarkChoices(ColumnKind kind, string color)
    {
        foreach (ColumnKindChoice choice in KindChoices)
        {
            choice.IsSelected = choice.Option.Kind == kind;
        }

        foreach (ColumnColorChoice choice in ColorChoices)
        {
            // Case is ignored, so a colour of "#FFAA00" matches a palette entry of "#ffaa00"; a
            // colour outside the palette leaves nothing selected.
            choice.IsSelected = string.Equals(choice.Color, color, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Replaces what the column holds, re-sorting its tasks in place.</summary>
    public void Update(BoardColumn column, IReadOnlyList<TaskCardViewModel> tasks)
    {
        Column = column;
        CollectionSync.SyncTo(Tasks, tasks);
        // The total is computed from the incoming list.
        Total = SumOf(tasks);
        NotifyCount();
    }

    [RelayCommand]
    private void StartAdd()
    {
        NewTitle = string.Empty;
        IsAdding = true;
    }

    [RelayCommand]
    private void CancelAdd()
    {
        NewTitle = string.Empty;
        IsAdding = false;
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // Trimming makes whitespace-only input count as empty.
        string title = NewTitle.Trim();
        if (title.Length == 0)
        {
            // Confirming with an empty title just stops adding, like starting with nothing typed.
            IsAdding = false;
            return;
        }

        if (Editor is null || IsCreating)
        {
            return;
        }

        // Clear and stay; the card the service creates appears on the board as usual.
        NewTitle = string.Empty;
        IsCreating = true;
        try
        {
            await Editor.CreateTaskAsync(this, title);
        }
        finally
        {
            // Reset even when creation throws, so adding is never blocked for good.
            IsCreating = false;
        }
    }

    /// <summary>Fills the settings menu fields with the column's current values.</summary>
    [RelayCommand]
    private void PrepareMenu()
    {
        RenameText = Column.Name;
        LimitText = Column.MaxTasks?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
    }

    [RelayCommand]
    private Task SetLimitAsync()
    {
        // Blank or anything non-numeric clears the limit; zero or less has no sensible meaning.
        string text = LimitText.Trim();
        // NumberStyles.Integer allows only whitespace and a sign, so "3" gives 3, while "0", "-2",
        // "2.5" and "1,000" all give null.
        int? limit = int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int parsed) && parsed > 0
            ? parsed
            : (int?)null;

        // Rewrite the box to what was actually applied.
        LimitText = limit?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        // Nullable equality treats null against null as equal, so clearing an already empty limit
        // calls nothing.
        return limit == Column.MaxTasks ? Task.CompletedTask : Change((columns, i) => columns[i].MaxTasks = limit);
    }

    [RelayCommand]
    private Task ClearLimitAsync()
    {
        LimitText = string.Empty;
        return Column.MaxTasks is null ? Task.CompletedTask : Change((columns, i) => columns[i].MaxTasks = null);
    }

    [RelayCommand]
    private Task RenameAsync()
    {
        string name = RenameText.Trim();
        return name.Length == 0 || name == Column.Name ? Task.CompletedTask : Change((columns, i) => columns[i].Name = name);
    }

    [RelayCommand]
    private Task MoveLeftAsync() => Change((columns, i) =>
    {
        // Swaps with the neighbour, so for A,B,C with i = 1 the list becomes B,A,C. At the edge
        // the list is unchanged, but Editor is still called.
        if (i > 0)
        {
            (columns[i - 1], columns[i]) = (columns[i], columns[i - 1]);
        }
    });

    [RelayCommand]
    private Task MoveRightAsync() => Change((columns, i) =>
    {
        if (i < columns.Count - 1)
        {
            (columns[i + 1], columns[i]) = (columns[i], columns[i + 1]);
        }
    });

    [RelayCommand]
    private Task SetKindAsync(ColumnKindChoice choice)
    {
        if (choice.Option.Kind == Column.Kind)
        {
            return Task.CompletedTask;
        }

        // The card behind the menu stays open, so the checkmark has to move with the change.
        MarkChoices(choice.Option.Kind, Column.Color);
        return Change((columns, i) => columns[i].Kind = choice.Option.Kind);
    }

    [RelayCommand]
    private Task SetColorAsync(ColumnColorChoice choice)
    {
        if (string.Equals(choice.Color, Column.Color, StringComparison.OrdinalIgnoreCase))
        {
            return Task.CompletedTask;
        }

        // Because the check above ignores case, a change that differs only in case is never
        // applied.
        MarkChoices(Column.Kind, choice.Color);
        return Change((columns, i) => columns[i].Color = choice.Color);
    }

    // Confirmation lives on the board screen; these just hand the column over to it.

    [RelayCommand]
    private Task ArchiveColumnAsync() => Editor?.ArchiveColumnAsync(this) ?? Task.CompletedTask;

    /// <summary>
    /// Without an Editor, the command completes without doing anything.
    /// </summary>
    [RelayCommand]
    private Task ArchiveCompletedAsync() => Editor?.ArchiveCompletedAsync(this) ?? Task.CompletedTask;

    /// <summary>
    /// The delegate receives the column list and this column's index in it. Whatever Editor does
    /// with the result is outside this class.
    /// </summary>
    private Task Change(Action<List<BoardColumn>, int> change) => Editor?.ChangeColumnAsync(this, change) ?? Task.CompletedTask;

    /// <summary>The sum of the first value field shown on cards, as display text.</summary>
    private static string? SumOf(IReadOnlyList<TaskCardViewModel> tasks)
    {
        // Takes the first matching field in task order; every card is then summed on that field's
        // Id.
        BoardField? field = tasks.SelectMany(t => t.BoardFields).FirstOrDefault(f => f.Type is FieldType.Money or FieldType.Number && f.ShowOnCard);
        if (field is null)
        {
            return null;
        }

        // Values are parsed with the invariant culture. Missing or unparsable values count as 0,
        // so "2.5", "3" and a missing value give 5.5, and "1,250.50" parses because
        // NumberStyles.Number allows thousands separators.
        decimal sum = tasks.Sum(t =>
            t.Task.FieldValues.TryGetValue(field.Id, out string? text) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : 0m);
        // The sum is passed on as invariant text, and FieldValues.Display shapes how it appears.
        return FieldValues.Display(field, sum.ToString(CultureInfo.InvariantCulture));
    }
}
