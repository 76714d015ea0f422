/*
 * Lists the steps a board automation can take on a task when it runs.
 */
namespace Raltalix.Core.Automations;

public enum AutomationAction
{
    MoveToColumn,
    AddLabel,
    SetPriority,
    AddPerson,
    SetDueInDays,
    Archive,
    ArchiveAfterDays
}
