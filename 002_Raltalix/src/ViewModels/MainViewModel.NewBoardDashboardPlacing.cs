/*
 * Drives three flows of the main screen: creating a board, loading the dashboard and placing
 * tasks. Board creation loops between the new-board page and the template editor. It carries the
 * typed name and chosen template across each round, then loads the created board in Kanban mode.
 * The dashboard load runs its three queries in parallel and keeps the results only while the
 * selected board still has the requested scope. Placement updates locally and then calls the
 * workspace, counting in-flight placements in a shared field so that only the last one to finish
 * reloads the tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.ViewModels;

public partial class MainViewModel : ViewModelBase, IColumnEditor, ITaskActions
{
    /// <summary>
    /// Walk the user through creating a board. Asking for a new template opens the template editor and then returns
    /// to the board page with the name kept and the new template preselected.
    /// </summary>
    private async Task NewBoardAsync()
    {
        var boardName = string.Empty;
        Guid? preselectTemplateId = null;
        NewBoardViewModel newBoard;
        // Each pass builds a fresh page seeded with the name and template from the previous pass.
        // The loop exits only when the page closes without asking for a template.
        while (true)
        {
            newBoard = new NewBoardViewModel(_boardService, _templates, _dialogService)
            {
                BoardName = boardName,
                PreselectTemplateId = preselectTemplateId,
            };
            newBoard.LoadCommand.Execute(null);
            await ShowSheetAsync(newBoard);
            if (!newBoard.CreateTemplateRequested) break;

            boardName = newBoard.BoardName;
            var editor = new TemplateEditorViewModel(_templates, _companies, _dialogService);
            editor.LoadCommand.Execute(null);
            await ShowSheetAsync(editor);
            // When the editor created nothing, this falls back to the board page's current
            // template selection, so the earlier choice survives a cancelled editor.
            preselectTemplateId = editor.Created?.Id ?? newBoard.Selected?.Template?.Id;
        }

        // A missing id means no board was created, so the view stays as it was.
        if (newBoard.CreatedBoardId is not { } boardId) return;
        await LoadBoardsAsync(boardId, false);
        SetViewMode(ViewMode.Kanban);
    }

    /// <summary>
    /// Load the active tasks of <paramref name="scope"/> (the completed ones among them) and the archived ones, together with
    /// the board's archived columns.
    /// Results are dropped if the user switched boards in the meantime.
    /// </summary>
    private async Task LoadDashboardAsync(TaskScope scope)
    {
        var today = DateOnly.FromDateTime(DateTime.Now);
        try
        {
            var open = _taskQueries.GetTasksAsync(scope, TaskListFilter.Active, today);
            var completed = _taskQueries.GetTasksAsync(scope, TaskListFilter.Archived, today);
            var board = SelectedBoard;
            // The all-boards view has no archived columns, so an already completed empty list is
            // awaited instead.
            var archived = board is { IsAllBoards: false }
                ? ArchivedColumnsAsync(board, true)
                : Task.FromResult(new List<BoardColumn>());
            await Task.WhenAll(open, completed, archived);

            // This check runs after the await. If the user switched to a board of another scope
            // meanwhile, the results are discarded and no refresh happens.
            if (SelectedBoard is not { } current || current.Scope != scope) return;

            _dashboardArchivedColumns = archived.Result;
            // A task found in both lists appears once, keeping its first copy, which is the open
            // one.
            _dashboardTasks = open.Result.Concat(completed.Result).DistinctBy(t => t.Id).ToList();
            if (SelectedBoard?.IsMyDay ?? false)
                _dashboardTasks = OnlyMyDay(_dashboardTasks, _loadedColumns, today);
            else if (SelectedBoard?.IsSharedTasks ?? false)
                _dashboardTasks = OnlySharedWithMe(_dashboardTasks);
        }
        catch (ServerUnavailableException ex)
        {
            _status.ReportOffline(ex);
        }
        // This also runs after an offline failure, redrawing from the data already held.
        RefreshDashboard();
    }

    /// <summary>
    /// Place a task in a column, locally first and then on the server. The tasks are reloaded once the last
    /// pending placement has finished.
    /// </summary>
    public async Task PlaceTaskAsync(Guid taskId, Guid columnId, Guid? beforeTaskId)
    {
        var card = _loadedCards.FirstOrDefault(c => c.Task.Id == taskId);
        // This is computed before PlaceLocally moves the card, and an unknown card counts as a
        // column change.
        bool changesColumn = card is null || card.Task.ColumnId != columnId;
        if (!PlaceLocally(taskId, columnId, beforeTaskId)) return;
        if (changesColumn) WarnIfOverLimit(columnId);

        _placing++;
        try
        {
            await _taskService.PlaceAsync(taskId, columnId, beforeTaskId);
        }
        finally
        {
            // The decrement runs even if the server call throws. With two placements pending, the
            // first to finish leaves 1 and only the second triggers the reload.
            if (--_placing == 0) await LoadTasksAsync();
        }
    }
}
