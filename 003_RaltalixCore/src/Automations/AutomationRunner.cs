namespace Raltalix.Core.Automations;

using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

/// <summary>
/// Runs a board's enabled automations for what just happened to a task. A MovedToColumn rule
/// fires only for a task now in its anchor column; the rules that wait (DuePassed,
/// ArchiveAfterDays) are not run here. Each rule that acts is written to the task's history.
/// </summary>
public class AutomationRunner(IAutomationRepository automations, IClock clock)
{
    public async Task RunAsync(TaskItem task, AutomationTrigger trigger)
    {
        if (task.BoardId is not { } boardId)
            return;
        foreach (var rule in await automations.GetEnabledAsync(boardId, trigger))
        {
            if (trigger == AutomationTrigger.MovedToColumn && rule.Anchor != task.ColumnId)
                continue;
            var acted = rule.Action switch
            {
                AutomationAction.MoveToColumn when rule.TargetColumn is { } column && column != task.ColumnId
                    => await automations.MoveTaskAsync(task.Id, column),
                AutomationAction.AddLabel when rule.TargetLabel is { } label && !task.LabelIds.Contains(label)
                    => await Run(automations.AddLabelAsync(task.Id, label)),
                AutomationAction.SetPriority when rule.TargetPriority is { } priority && priority != task.Priority
                    => await Run(automations.SetPriorityAsync(task.Id, priority)),
                AutomationAction.AddPerson when rule.TargetUserId is { } user
                    => await Run(automations.AddPersonAsync(task.Id, user)),
                AutomationAction.SetDueInDays when rule.Value is { } days
                    => await Run(automations.SetDueAsync(task.Id, clock.Today.AddDays(days))),
                AutomationAction.Archive => await Run(automations.ArchiveAsync(task.Id)),
                _ => false,
            };
            if (acted)
                await automations.LogAsync(task.Id, rule.Description);
        }
    }

    private static async Task<bool> Run(Task action)
    {
        await action;
        return true;
    }
}
