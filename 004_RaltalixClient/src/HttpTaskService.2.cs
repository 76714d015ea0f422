/*
 * Sends each kind of task change to the API on its own route, each one call on the shared
 * ApiClient with no client-side state. The changes cover creating, editing, assigning, moving,
 * placing, advancing, archiving, deleting and restoring.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Client;

/// <summary>Task mutations against the Raltalix API. The route names each command,
/// so the handler knows exactly what the person did.</summary>
public sealed class HttpTaskService(ApiClient api) : ITaskService
{
    public Task<TaskItem?> CreateAsync(NewTask input)
        => api.PostAsync<TaskItem>("tasks", input);

    public Task UpdateAsync(Guid taskId, TaskChanges changes)
        => api.PutAsync($"tasks/{taskId}", changes);

    public Task AssignAsync(Guid taskId, Guid? userId)
        => api.PutAsync($"tasks/{taskId}/assignee", new AssignRequest(userId));

    /// <summary>
    /// viaDrag is only passed through in the body; the column move is the same request either way.
    /// </summary>
    public Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false)
        => api.PostAsync($"tasks/{taskId}/move", new MoveTaskRequest(columnId, viaDrag));

    /// <summary>
    /// Placing adds a position to the move: beforeTaskId goes in the body beside the column, and a
    /// null value is sent as it is.
    /// </summary>
    public Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId)
        => api.PostAsync($"tasks/{taskId}/place", new PlaceTaskRequest(columnId, beforeTaskId));

    public Task AdvanceAsync(Guid taskId)
        => api.PostAsync($"tasks/{taskId}/advance");

    public Task ArchiveAsync(Guid taskId)
        => api.PostAsync($"tasks/{taskId}/archive");

    public Task DeleteAsync(Guid taskId)
        => api.DeleteAsync($"tasks/{taskId}");

    public Task RestoreAsync(Guid taskId)
        => api.PostAsync($"tasks/{taskId}/restore");
}
