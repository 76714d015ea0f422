/*
 * The host's requests to the main screen, through AppPlatform: open a task (a notification
 * tapped), complete or snooze one (a notification's action button), and a task shared in from
 * another app. The shell attaches the screen once its boards are loaded; what arrived before
 * waits parked in AppPlatform and is taken then. The shell detaches it when the screen goes.
 */
using Avalonia.Threading;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class MainViewModel
{
    /// <summary>Takes the host's requests from now on, and the ones parked until now.</summary>
    public void AttachPlatformRequests()
    {
        AppPlatform.TaskOpenRequested += OnTaskOpenRequested;
        AppPlatform.TaskActionRequested += OnTaskActionRequested;
        AppPlatform.NewTaskRequested += OnNewTaskRequested;
        if (AppPlatform.PendingTaskToOpen is { } taskId)
        {
            AppPlatform.PendingTaskToOpen = null;
            _ = OpenLinkedTaskAsync(taskId);
        }
        if (AppPlatform.PendingTaskAction is var (id, action))
        {
            AppPlatform.PendingTaskAction = null;
            _ = ApplyTaskActionAsync(id, action);
        }
        if (AppPlatform.PendingNewTask is { } shared)
        {
            AppPlatform.PendingNewTask = null;
            _ = CreateSharedTaskAsync(shared);
        }
    }

    public void DetachPlatformRequests()
    {
        AppPlatform.TaskOpenRequested -= OnTaskOpenRequested;
        AppPlatform.TaskActionRequested -= OnTaskActionRequested;
        AppPlatform.NewTaskRequested -= OnNewTaskRequested;
    }

    // The host may raise them from any thread; the screen changes on the UI thread.
    private void OnTaskOpenRequested(Guid taskId) => Dispatcher.UIThread.Post(() => _ = OpenLinkedTaskAsync(taskId));

    private void OnTaskActionRequested(Guid taskId, PushTaskAction action) =>
        Dispatcher.UIThread.Post(() => _ = ApplyTaskActionAsync(taskId, action));

    private void OnNewTaskRequested(SharedTask shared) => Dispatcher.UIThread.Post(() => _ = CreateSharedTaskAsync(shared));

    /// <summary>Completes the task, or snoozes it to tomorrow as the bulk snooze does, and shows the board again.</summary>
    private async Task ApplyTaskActionAsync(Guid taskId, PushTaskAction action)
    {
        try
        {
            if (action == PushTaskAction.Complete)
                await _taskService.CompleteAsync(taskId);
            else
                await _bulkTaskService.ApplyAsync(new BulkTaskRequest([taskId], BulkAction.SetDue,
                    DueDate: Snooze.Date(SnoozeOption.Tomorrow, Today)));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            return;
        }
        await LoadTasksAsync();
    }

    /// <summary>
    /// A shared task goes to the first column of the board on screen (the personal board's when
    /// several show), and its sheet opens.
    /// </summary>
    private async Task CreateSharedTaskAsync(SharedTask shared)
    {
        TaskItem task;
        try
        {
            var scope = SelectedBoard is { IsAllBoards: false } board ? board.Scope : TaskScope.Board(null);
            var column = (await _boardQueries.GetColumnsAsync(scope)).First(c => !c.IsNotes);
            task = await _taskService.CreateAsync(new NewTask(shared.Title, column.BoardId, column.Id, Description: shared.Description));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            return;
        }
        await LoadTasksAsync();
        await OpenLinkedTaskAsync(task.Id);
    }
}
