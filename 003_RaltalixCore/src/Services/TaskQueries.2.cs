/*
 * Read-only task queries that turn a list filter into the matching repository call, and also run
 * comment search, single-task lookup and newest-first activity history.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

public class TaskQueries : ITaskQueries
{
    private readonly ITaskRepository        _tasks;
    private readonly IActivityLogRepository _activityLog;

    public TaskQueries(ITaskRepository tasks, IActivityLogRepository activityLog)
    {
        _tasks = tasks; _activityLog = activityLog;
    }

    public async Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today)
    {
        switch (filter)
        {
            case TaskListFilter.DueToday:
                return await _tasks.GetDueOnAsync(today, scope);
            case TaskListFilter.Overdue:
                return await _tasks.GetOverdueAsync(today, scope);
            case TaskListFilter.Archived:
                // Archived means soft-deleted: deleted rows are included in the load, then only
                // those with DeletedAt set are kept.
                return (await _tasks.GetByScopeAsync(scope, includeDeleted: true)).Where(t => t.DeletedAt.HasValue).ToList();
            default:
                // Every other filter value falls back to the non-deleted tasks in scope.
                return await _tasks.GetByScopeAsync(scope, includeDeleted: false);
        }
    }

    public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query)
        => _tasks.SearchCommentsAsync(scope, TaskSearch.Terms(query));

    public Task<TaskItem?> GetTaskAsync(Guid taskId)
        => _tasks.GetByIdAsync(taskId);

    public async Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId)
        => (await _activityLog.GetByTaskAsync(taskId)).OrderByDescending(e => e.CreatedAt).ToList();
}
