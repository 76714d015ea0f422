/*
 * Picks which tasks a list shows: active, due today, overdue or archived.
 */
namespace Raltalix.Core.Enums;

public enum TaskListFilter
{
    Active,
    DueToday,
    Overdue,
    Archived
}
