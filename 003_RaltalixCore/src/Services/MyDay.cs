/*
 * Filters tasks into a user's agenda and places each by due date; both checks are independent pure
 * functions.
 */
using Raltalix.Core.Models;
namespace Raltalix.Core.Services;

// The agenda query. Included: incomplete, not deleted, due within `DaysAhead` (overdue included),
// and assignee-bound to the viewer, or owner-bound when the task is unassigned.
public static class MyDay
{
    /// <summary>
    /// The bound is inclusive: if today is the 1st, tasks due through the 8th qualify, and with no
    /// lower bound overdue tasks stay.
    /// </summary>
    public const int DaysAhead = 7;

    /// <summary>
    /// Tasks without a due date never qualify, and assigning a task to someone else hides it from
    /// its owner.
    /// </summary>
    public static bool Includes(TaskItem task, Guid userId, DateOnly today) =>
        task.CompletedAt is null && task.DeletedAt is null
        && task.DueDate is { } due && due <= today.AddDays(DaysAhead)
        && (task.AssignedToUserId == userId || (task.AssignedToUserId is null && task.OwnerUserId == userId));

    // The four-bucket split: overdue / today / tomorrow / next days.
    public static MyDayBucket Bucket(DateOnly due, DateOnly today) =>
        due < today ? MyDayBucket.Overdue
        : due == today ? MyDayBucket.Today
        : due == today.AddDays(1) ? MyDayBucket.Tomorrow
        : MyDayBucket.NextDays;
}
