using Raltalix.Core.Automations;

namespace Raltalix.Core.Interfaces;

public interface IAutomationRepository
{
    Task<List<BoardAutomation>> GetByBoardAsync(Guid boardId);
    Task AddAsync(BoardAutomation automation);
    Task SetEnabledAsync(Guid automationId, bool enabled);
    Task DeleteAsync(Guid automationId);
    Task<List<BoardAutomation>> GetEnabledAsync(Guid boardId, AutomationTrigger trigger);
    Task<BoardAutomation?> GetForRunAsync(Guid automationId);
    /// <summary>
    /// False when the move did not happen, so nothing further follows from it.
    /// </summary>
    Task<bool> MoveTaskAsync(Guid taskId, Guid columnId);
    Task AddLabelAsync(Guid taskId, Guid labelId);
    Task SetPriorityAsync(Guid taskId, Enums.TaskPriority priority);
    Task AddPersonAsync(Guid taskId, Guid userId);
    Task SetDueAsync(Guid taskId, DateOnly dueDate);
    Task ArchiveAsync(Guid taskId);
    /// <summary>
    /// Written as the automation's activity entry for the task.
    /// </summary>
    Task LogAsync(Guid taskId, string description);

    // Enabled automations that are due for their once-a-day scan: DuePassed ones
    // whose task is still open with a due date already past, and ArchiveAfterDays
    // ones whose task has sat in the anchor column that long.
    Task<List<ScheduledAutomationRun>> GetDuePassedAsync(DateOnly today);
    /// <summary>
    /// ArchiveAfterDays counts time spent in the column, so it takes a UTC instant rather than a
    /// calendar day.
    /// </summary>
    Task<List<ScheduledAutomationRun>> GetArchiveAfterDaysAsync(DateTime nowUtc);

    // Records a run, and reports whether it was the first for that task - so a
    // DuePassed automation runs once per task rather than every day it stays
    // overdue.
    Task<bool> TryMarkRunAsync(Guid automationId, Guid taskId);
}
