/*
 * Names each event a user can be notified about, from task and board changes to due reminders,
 * company invitations and celebrations.
 */
namespace Raltalix.Core.Enums;

public enum NotificationType
{
    AddedToTask,
    AddedToBoard,
    Mentioned,
    Commented,
    TaskCreated,
    PriorityChanged,
    DueDateChanged,
    TitleChanged,
    Moved,
    AttachmentAdded,
    Archived,
    DueReminder,
    CompanyInvitation,
    Assigned,
    Celebration
}
