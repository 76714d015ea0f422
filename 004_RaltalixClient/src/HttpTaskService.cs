/*
 * Sends each task change as one request on the shared ApiClient. Creating and editing go to tasks,
 * state changes such as move, place, advance, complete, reopen, archive and restore are POSTs to
 * an action route under the task, and single-field updates use PUT on a sub-route. Nothing is
 * cached, so callers see only what the server returns or the error it raises.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ITaskService"/> that calls the self-hosted Raltalix server. The shape counterpart
/// of <c>SupabaseTaskService</c>: same contract, the server does the deciding over there.
/// </summary>
public sealed class HttpTaskService : ITaskService
{
    private readonly ApiClient _api;

    public HttpTaskService(ApiClient api) => _api = api;

    public Task<TaskItem> CreateAsync(NewTask input) => _api.PostAsync<TaskItem>("tasks", input);

    public Task UpdateAsync(Guid taskId, TaskChanges changes) => _api.PutAsync($"tasks/{taskId}", changes);

    public Task AssignAsync(Guid taskId, Guid? userId) => _api.PutAsync($"tasks/{taskId}/assignee", new AssignRequest(userId));

    /// <summary>
    /// viaDrag travels in the body with the target column, so the server can tell a drag from other
    /// moves. It is false unless the caller sets it.
    /// </summary>
    public Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false)
        => _api.PostAsync($"tasks/{taskId}/move", new MoveTaskRequest(columnId, viaDrag));

    /// <summary>
    /// A null beforeTaskId is sent unchanged in the body together with the target column.
    /// </summary>
    public Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId)
        => _api.PostAsync($"tasks/{taskId}/place", new PlaceTaskRequest(columnId, beforeTaskId));

    public Task AdvanceAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/advance");

    public Task CompleteAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/complete");

    public Task ReopenAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/reopen");

    public Task SetCompletedOnAsync(Guid taskId, DateOnly date) => _api.PutAsync($"tasks/{taskId}/completed-on", new CompletedOnRequest(date));

    public Task ArchiveAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/archive");

    public Task DeleteAsync(Guid taskId) => _api.DeleteAsync($"tasks/{taskId}");

    public Task RestoreAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/restore");

    /// <summary>
    /// This works on a whole column rather than a task, so it sits under columns/. The int returned
    /// is the Tasks field of the server's reply.
    /// </summary>
    public async Task<int> ArchiveCompletedAsync(Guid columnId)
        => (await _api.PostAsync<ColumnTasksResult>($"columns/{columnId}/archive-completed")).Tasks;
}
