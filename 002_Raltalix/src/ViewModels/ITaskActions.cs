/*
 * The task changes that views outside the board (the task sheet's composer) hand back to the main
 * screen, which sends them and reloads its cards. Each returns the task's card as reloaded, or null
 * when the task no longer shows on the board.
 */
namespace Raltalix.ViewModels;

public interface ITaskActions
{
    Task<TaskCardViewModel?> MoveToColumnAsync(TaskCardViewModel card, Guid columnId);
    Task<TaskCardViewModel?> AssignAsync(TaskCardViewModel card, Guid? userId);
    Task<TaskCardViewModel?> SetDueAsync(TaskCardViewModel card, DateOnly? dueDate);
}
