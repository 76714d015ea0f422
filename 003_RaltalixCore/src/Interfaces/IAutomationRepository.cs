/*
 * Backs board automations. It covers per-board add, list, enable and delete, and lookups of
 * enabled automations by trigger for event-driven runs. Two scheduled queries find due-passed and
 * archive-after-days candidates, and a set of task steps carries out each action. A runner
 * collects candidates, calls TryMarkRunAsync for each automation and task pair, and on false moves
 * on without applying steps or logging.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;

namespace Raltalix.Core.Interfaces;

public interface IAutomationRepository
{
    Task<List<BoardAutomation>> GetByBoardAsync(Guid boardId);
    Task AddAsync(BoardAutomation automation);
    Task SetEnabledAsync(Guid automationId, bool enabled);
    Task DeleteAsync(Guid automationId);

    /// <summary>
    /// Enabled automations on a board for a given trigger.
    /// </summary>
    Task<List<BoardAutomation>> GetEnabledAsync(Guid boardId, AutomationTrigger trigger);

    /// <summary>The automation, whether or not it is enabled — for the app running it.</summary>
    Task<BoardAutomation?> GetForRunAsync(Guid automationId);

    /// <summary>
    /// The steps an automation takes on a task when it runs.
    /// </summary>
    Task<bool> MoveTaskAsync(Guid taskId, Guid columnId);
    /// <summary>
    /// Unlike MoveTaskAsync, this step and the ones after it return no result.
    /// </summary>
    Task AddLabelAsync(Guid taskId, Guid labelId);
    Task SetPriorityAsync(Guid taskId, TaskPriority priority);
    Task AddPersonAsync(Guid taskId, Guid userId);
    /// <summary>
    /// Takes an absolute date, while the SetDueInDays action names a day count.
    /// </summary>
    Task SetDueAsync(Guid taskId, DateOnly dueDate);
    Task ArchiveAsync(Guid taskId);
    Task LogAsync(Guid taskId, string description);

    /// <summary>
    /// Tasks with a due-date-passed automation due to fire.
    /// </summary>
    Task<List<ScheduledAutomationRun>> GetDuePassedAsync(DateOnly today);

    /// <summary>
    /// Tasks with an archive-after-days automation going stale.
    /// </summary>
    Task<List<ScheduledAutomationRun>> GetArchiveAfterDaysAsync(DateTime nowUtc);

    /// <summary>
    /// Reserves the right to run this automation for this task — false when
    /// it may not run, so the caller moves on.
    /// </summary>
    Task<bool> TryMarkRunAsync(Guid automationId, Guid taskId);
}
