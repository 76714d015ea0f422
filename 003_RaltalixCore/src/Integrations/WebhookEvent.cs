/*
 * Lists every task, column, label and field change a webhook can report. Members take implicit
 * values by position, so inserting one shifts the numbers of all that follow.
 */
namespace Raltalix.Core.Integrations;

public enum WebhookEvent
{
    TaskCreated,
    TaskMoved,
    TaskCompleted,
    TaskCommented,
    TaskReopened,
    TaskArchived,
    TaskRestored,
    TaskDeleted,
    TaskRenamed,
    DatesChanged,
    PriorityChanged,
    LabelsChanged,
    FieldValuesChanged,
    PersonAdded,
    AssigneeChanged,
    BoardPersonAdded,
    SubtaskAdded,
    DependencyAdded,
    ChecklistItemAdded,
    ChecklistItemDone,
    AttachmentAdded,
    ColumnAdded,
    LabelAdded,
    FieldAdded,
    FieldChanged
}
