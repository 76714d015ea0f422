using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Read-only questions about tasks, answered only with what the caller may see (see docs/tasks.md and
/// docs/sharing.md).</summary>
public interface ITaskQueries
{
    /// <summary>The tasks the caller may see in that scope under <paramref name="filter"/>, with
    /// <paramref name="today"/> deciding what is due and overdue (G-117, docs/tasks.md).</summary>
    Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today);

    /// <summary>Tasks whose comments match <paramref name="query"/>, with which terms each one matched (see
    /// docs/tasks.md). A blank query matches nothing, which is how a search box works.</summary>
    Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query);

    /// <summary>What was done to a task. Reached the same way the task is read, so somebody may not ask what was done
    /// to one they may not see either (G-193).</summary>
    Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId);

    /// <summary>One task as the caller may see it.</summary>
    Task<TaskItem> GetTaskAsync(Guid taskId);
}
