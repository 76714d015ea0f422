/*
 * Kinds of bulk task action and the task fields a change can refer to.
 */
namespace Raltalix.Core.Services;

public enum BulkAction
{
    Duplicate,
    Complete,
    Reopen,
    Move,
    SetDue,
    SetFields,
    SetParent,
    AddBlocker,
    Archive,
    AddLabels,
    RemoveLabels,
    SetPriority,
    Assign,
    Delete
}

public enum TaskField { Title, DueDate, Priority, Board, Recurrence, Description, CustomFields, StartDate }
