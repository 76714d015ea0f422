/*
 * Lists the events that can make a board automation fire for a task.
 */
namespace Raltalix.Core.Automations;

public enum AutomationTrigger
{
    TaskCreated,
    MovedToColumn,
    Completed,
    DuePassed
}
