/*
 * Plain enums shared across the core: task priority, recurrence, list filters, sharing, roles,
 * notification types and attachment scan states.
 */
namespace Raltalix.Core.Enums;

/// <summary>
/// Members take the values 0, 1 and 2 in order, so comparing values ranks Low below High.
/// </summary>
public enum TaskPriority
{
    Low,
    Medium,
    High
}

public enum RecurrenceFrequency
{
    Daily,
    Weekdays,
    Weekly,
    Monthly,
    Yearly
}

public enum TaskListFilter
{
    Active,
    DueToday,
    Overdue,
    Archived
}

public enum ShareResourceType
{
    Task,
    Board
}

public enum SharePermission
{
    View,
    Edit
}

public enum UserRole
{
    Member,
    Admin
}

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
    Assigned
}

public enum AttachmentScanStatus
{
    NotScanned,
    Clean,
    Blocked
}
