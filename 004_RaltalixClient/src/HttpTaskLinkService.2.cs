/*
 * Reads a task's subtask and blocker links and edits them over the API. Blockers are added by POST
 * with the blocker id in the body and removed by DELETE with it in the path.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Subtask and blocker editing against the Raltalix API.</summary>
public sealed class HttpTaskLinkService(ApiClient api) : ITaskLinkService
{
    public Task<TaskLinks> GetAsync(Guid taskId)
        => api.GetAsync<TaskLinks>($"tasks/{taskId}/links");

    public Task AddBlockerAsync(Guid taskId, Guid blockerTaskId)
        => api.PostAsync($"tasks/{taskId}/blockers", new BlockerRequest(blockerTaskId));

    public Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId)
        => api.DeleteAsync($"tasks/{taskId}/blockers/{blockerTaskId}");

    public Task DetachFromParentAsync(Guid taskId) => api.DeleteAsync($"tasks/{taskId}/parent");
}
