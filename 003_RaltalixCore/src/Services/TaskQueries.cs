/*
 * Serves the task page's reads by turning each request into repository calls: list filters become
 * due-date, overdue or scope lookups, comment searches pass through parsed terms, and history is
 * sorted here. The two injected repositories are the only shared state.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

/// <summary>
/// The read side over the task domain (CQRS queries). Reading has no side
/// effects. The task query page calls this and renders what it returns; the
/// read logic lives here, not on the page.
/// </summary>
public class TaskQueries : ITaskQueries
{
  private readonly ITaskRepository tasks;
  private readonly IActivityLogRepository activityLog;

  public TaskQueries(ITaskRepository tasks, IActivityLogRepository activityLog)
  {
    this.tasks = tasks;
    this.activityLog = activityLog;
  }

  public async Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today)
  {
    // Archived fetches the scope with archived tasks included, then keeps only those with
    // DeletedAt set; any other filter value gets the unarchived scope list.
    return filter switch
    {
      TaskListFilter.DueToday => await tasks.GetDueOnAsync(today, scope),
      TaskListFilter.Overdue => await tasks.GetOverdueAsync(today, scope),
      TaskListFilter.Archived => (await tasks.GetByScopeAsync(scope, includeDeleted: true))
          .Where(t => t.DeletedAt.HasValue).ToList(),
      _ => await tasks.GetByScopeAsync(scope, includeDeleted: false),
    };
  }

  public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query)
      => tasks.SearchCommentsAsync(scope, TaskSearch.Terms(query));

  public Task<TaskItem?> GetTaskAsync(Guid taskId) => tasks.GetByIdAsync(taskId);

  public async Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId)
  {
    // Newest entry first; the repository's own order is not relied on.
    return (await activityLog.GetByTaskAsync(taskId)).OrderByDescending(e => e.CreatedAt).ToList();
  }
}
