/*
 * Shows the team's archived boards, lists and tasks as three filtered collections, and restores or
 * permanently deletes them. LoadAsync fetches everything into the unfiltered _all lists, and Show
 * copies the entries matching Query into the bound collections. Show runs again on every query
 * change and after each restore or delete. Restore and delete call the services first and touch
 * local state only on success; a user-facing failure just sets ErrorMessage. Changed tells the
 * caller whether its board needs reloading once the sheet closes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

using static Raltalix.Core.Services.TaskSearch;

namespace Raltalix.ViewModels;

/// <summary>Everything the team archived: boards, lists and tasks.
/// Restores all of them, and can delete the boards and tasks for good.</summary>
/// <param name="ownedBoards">The ids of the boards whose archived lists are
/// shown. <c>null</c> shows no archived lists.</param>
public partial class ArchiveViewModel(
  IBoardService boards,
  ITaskService tasks,
  ITaskQueries taskQueries,
  IDialogService dialogs,
  Func<Guid?, string> boardName,
  IReadOnlyList<Guid?>? ownedBoards = null) : SheetViewModel {
  private readonly IBoardService _boards = boards;
  private readonly ITaskService _tasks = tasks;
  private readonly ITaskQueries _taskQueries = taskQueries;
  private readonly IDialogService _dialogs = dialogs;
  private readonly Func<Guid?, string> _boardName = boardName;
  private readonly IReadOnlyList<Guid?>? _ownedBoards = ownedBoards;

  /// <summary>
  /// Notifying IsEmpty here keeps the empty state hidden until the first load has finished, since
  /// IsEmpty is false while IsLoaded is.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(HasBoards), nameof(HasColumns), nameof(HasTasks), nameof(IsEmpty))]
  private bool _isLoaded;

  [ObservableProperty] private string _query = "";
  [ObservableProperty] private string? _errorMessage;

  public override string Title => L.T("Arquivados");

  /// <summary>The boards shown — the <see cref="Query"/> filter applied.</summary>
  public ObservableCollection<ArchivedItem> Boards { get; } = [];

  /// <summary>The lists shown — the <see cref="Query"/> filter applied.</summary>
  public ObservableCollection<ArchivedItem> Columns { get; } = [];

  /// <summary>The tasks shown — the <see cref="Query"/> filter applied.</summary>
  public ObservableCollection<ArchivedItem> Tasks { get; } = [];

  public bool HasBoards => Boards.Count > 0;
  public bool HasColumns => Columns.Count > 0;
  public bool HasTasks => Tasks.Count > 0;
  public bool IsEmpty => IsLoaded && Boards.Count == 0 && Columns.Count == 0 && Tasks.Count == 0;

  /// <summary>Set when something was restored or erased, so the calling view model
  /// reloads its board once the sheet closes.</summary>
  public bool Changed { get; private set; }

  /// <summary>
  /// The unfiltered results of the last load; Show filters from these, and Forget removes entries
  /// from them.
  /// </summary>
  private List<ArchivedItem> _allBoards = [], _allColumns = [], _allTasks = [];

  /// <summary>
  /// Filtering runs in memory on the loaded items, so typing never calls the services.
  /// </summary>
  partial void OnQueryChanged(string value) => Show();

  [RelayCommand]
  private async Task LoadAsync() {
    ErrorMessage = null;

    try {
      // The board, task and per-board list fetches all start before any await, so they run
      // concurrently.
      var boardsLoad = _boards.GetArchivedBoardsAsync();
      var tasksLoad = _taskQueries.GetTasksAsync(TaskScope.All, TaskListFilter.Archived, DateOnly.FromDateTime(DateTime.Now));
      // Each fetched list is paired with the board id it was asked for, which later supplies the
      // board name in its detail line; with no owned boards nothing is fetched.
      var columnLoads = (_ownedBoards ?? []).Select(async board =>
        (await _boards.GetArchivedColumnsAsync(board)).Select(c => (board, c))).ToList();

      await Task.WhenAll(boardsLoad, tasksLoad);
      var columns = (await Task.WhenAll(columnLoads)).SelectMany(c => c);

      // When the fetch throws a user-facing exception, the _all lists keep their previous
      // contents, and Show and IsLoaded still run below.
      _allBoards = [.. boardsLoad.Result.Select(b => new ArchivedItem(b.Id, b.Name, Archived(b.DeletedAt), ArchivedKind.Board))];
      // Lists are ordered newest archived first, and their detail is board name, date and task
      // count, e.g. a count of 3 uses the plural text with 3 while exactly 1 uses the singular.
      _allColumns = [.. columns.OrderByDescending(c => c.c.ArchivedAt).Select(c =>
        new ArchivedItem(c.c.Id, c.c.Name,
          $"{_boardName(c.board)} · {L.T("arquivada em {0}", L.LongDate(DateOnly.FromDateTime(c.c.ArchivedAt.ToLocalTime())))} · {(c.c.TaskCount == 1 ? L.T("1 tarefa") : L.T("{0} tarefas", c.c.TaskCount))}",
          ArchivedKind.Column))];
      // Tasks are ordered newest first; in a descending sort, tasks with no DeletedAt come last.
      _allTasks = [.. tasksLoad.Result.OrderByDescending(t => t.DeletedAt)
        .Select(t => new ArchivedItem(t.Id, t.Title, _boardName(t.BoardId) + " · " + Archived(t.DeletedAt), ArchivedKind.Task))];
    } catch (Exception e) when (ErrorReporter.IsUserFacing(e)) {
      ErrorMessage = e.Message;
    }

    Show();
    IsLoaded = true;
  }

  /// <summary>When something was archived, if its date is known.</summary>
  private static string Archived(DateTime? when) =>
    when is { } at ? L.T("arquivado em {0}", L.LongDate(DateOnly.FromDateTime(at.ToLocalTime()))) : L.T("arquivado");

  /// <summary>(Re)fills the lists from what was loaded, applying the query.</summary>
  private void Show() {
    var terms = Terms(Query);
    // Every term must occur in the normalized title plus detail, so a search can match a board
    // name or date shown in the detail. If Terms yields no terms, All is true and everything
    // shows.
    bool Matches(ArchivedItem item) => terms.All(t =>
      Normalize(item.Title + " " + item.Detail).Contains(t, StringComparison.Ordinal));

    CollectionSync.SyncTo(Boards, _allBoards.Where(Matches).ToList());
    CollectionSync.SyncTo(Columns, _allColumns.Where(Matches).ToList());
    CollectionSync.SyncTo(Tasks, _allTasks.Where(Matches).ToList());

    // The bound collections change without raising these computed properties, so they are
    // announced by hand.
    OnPropertyChanged(nameof(HasBoards));
    OnPropertyChanged(nameof(HasColumns));
    OnPropertyChanged(nameof(HasTasks));
    OnPropertyChanged(nameof(IsEmpty));
  }

  /// <param name="item">Supplied by the view — boards live in one list, tasks in another.</param>
  [RelayCommand]
  private async Task RestoreAsync(ArchivedItem item) {
    ErrorMessage = null;

    try {
      switch (item.Kind) {
        case ArchivedKind.Board: await _boards.RestoreBoardAsync(item.Id); break;
        case ArchivedKind.Column: await _boards.RestoreColumnAsync(item.Id); break;
        default: await _tasks.RestoreAsync(item.Id); break;
      }
    } catch (Exception e) when (ErrorReporter.IsUserFacing(e)) {
      ErrorMessage = e.Message;
      return;
    }

    if (item.Kind == ArchivedKind.Column) {
      // Back inside its board: reload the archive, and let the caller reload the board.
      await LoadAsync();
      Changed = true;
    } else {
      Forget(item);
    }
  }

  [RelayCommand]
  private async Task DeleteAsync(ArchivedItem item) {
    // The command can be invoked from the view for any item, so items that cannot be deleted are
    // ignored here.
    if (!item.CanDelete) return;
    var warning = item.Kind == ArchivedKind.Board
      ? L.T("Apagar o quadro \"{0}\" de vez, com todas as tarefas dele? Não dá para desfazer.", item.Title)
      : L.T("Apagar \"{0}\" de vez? Os comentários, a checklist, os anexos e o histórico também serão apagados. Não dá para desfazer.", item.Title);
    // A cancelled confirmation returns before ErrorMessage is cleared, leaving any earlier error
    // on screen.
    if (!await DeleteConfirmation.ConfirmDeleteAsync(_dialogs, warning, L.T("Apagar"))) return;

    ErrorMessage = null;

    try {
      // Anything that is not a board is deleted through the task service.
      if (item.Kind == ArchivedKind.Board) await _boards.DeleteBoardAsync(item.Id);
      else await _tasks.DeleteAsync(item.Id);
    } catch (Exception e) when (ErrorReporter.IsUserFacing(e)) {
      ErrorMessage = e.Message;
      return;
    }

    Forget(item);
  }

  /// <summary>Drops an item gone for good — from the lists it is in and the lists
  /// that back them.</summary>
  private void Forget(ArchivedItem item) {
    // Clearing all three lists is harmless because an item sits in only one of them.
    Changed = true;
    _allBoards.Remove(item);
    _allColumns.Remove(item);
    _allTasks.Remove(item);
    Show();
  }
}
