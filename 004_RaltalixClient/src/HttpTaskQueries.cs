/*
 * Reads tasks, comment-search hits and task history with GET requests on the shared ApiClient.
 * Every board-wide read builds its board segment from the TaskScope through BoardRoute.For, and
 * single-task reads go by task id.
 */
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ITaskQueries"/> that reads the board from the self-hosted Raltalix server. The
/// shape counterpart of <c>SupabaseTaskQueries</c>.
/// </summary>
public sealed class HttpTaskQueries : ITaskQueries
{
    private readonly ApiClient _api;

    public HttpTaskQueries(ApiClient api) => _api = api;

    /// <summary>
    /// today is formatted as yyyy-MM-dd and sent with the filter, so any date-relative filtering
    /// uses the caller's day.
    /// </summary>
    public Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today)
        => _api.GetAsync<List<TaskItem>>($"boards/{BoardRoute.For(scope)}/tasks?filter={filter}&today={today:yyyy-MM-dd}");

    /// <summary>
    /// The search text is escaped, so spaces, &amp; or # stay inside the q value instead of ending
    /// it.
    /// </summary>
    public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query)
        => _api.GetAsync<Dictionary<string, HashSet<Guid>>>(
            $"boards/{BoardRoute.For(scope)}/comment-search?q={Uri.EscapeDataString(query)}");

    // One task only — for a deep link. A missing task comes back as null.
    public async Task<TaskItem?> GetTaskAsync(Guid taskId)
    {
        // Raw bytes are read so that a missing task can come back as null. A present task is
        // deserialised with the shared ApiJson.Options.
        var bytes = await _api.GetBytesOrNullAsync($"tasks/{taskId}");
        return bytes is null ? null : JsonSerializer.Deserialize<TaskItem>(bytes, ApiJson.Options);
    }

    public Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId) => _api.GetAsync<List<ActivityLogEntry>>($"tasks/{taskId}/history");
}
