/*
 * Reads tasks, comment-search hits, one task and its history. All but the single-task read use the
 * ApiClient's typed GET.
 */
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Read-only task access against the Raltalix API.</summary>
public sealed class HttpTaskQueries(ApiClient api) : ITaskQueries
{
    /// <summary>
    /// The filter enum goes into the query through its ToString form, and today is formatted as
    /// yyyy-MM-dd.
    /// </summary>
    public Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today)
        => api.GetAsync<List<TaskItem>>(
            $"boards/{BoardRoute.For(scope)}/tasks?filter={filter}&today={today:yyyy-MM-dd}");

    public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query)
        => api.GetAsync<Dictionary<string, HashSet<Guid>>>(
            $"boards/{BoardRoute.For(scope)}/comment-search?q={Uri.EscapeDataString(query)}");

    public async Task<TaskItem?> GetTaskAsync(Guid taskId)
    {
        // When GetBytesOrNullAsync gives null, the method returns null; otherwise the bytes are
        // parsed with the shared ApiJson.Options.
        var bytes = await api.GetBytesOrNullAsync($"tasks/{taskId}");
        return bytes is null ? null : JsonSerializer.Deserialize<TaskItem>(bytes, ApiJson.Options);
    }

    /// <summary>What happened to a task; the order the server wrote it.</summary>
    public Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId)
        => api.GetAsync<List<ActivityLogEntry>>($"tasks/{taskId}/history");
}
