/*
 * Reads and changes a task's links, its blockers and its parent, with one request each on the
 * shared ApiClient. Every route starts from the task being changed.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ITaskLinkService"/> that calls the self-hosted Raltalix server. The shape
/// counterpart of <c>SupabaseTaskLinkService</c>: the contract is the same.
/// </summary>
public sealed class HttpTaskLinkService : ITaskLinkService
{
    private readonly ApiClient _api;

    public HttpTaskLinkService(ApiClient api) => _api = api;

    public Task<TaskLinks> GetAsync(Guid taskId) => _api.GetAsync<TaskLinks>($"tasks/{taskId}/links");

    /// <summary>
    /// Adding sends the blocker id in the body, while removal names it in the route, so both ids
    /// are needed to undo a link.
    /// </summary>
    public Task AddBlockerAsync(Guid taskId, Guid blockerTaskId) => _api.PostAsync($"tasks/{taskId}/blockers", new BlockerRequest(blockerTaskId));

    public Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId) => _api.DeleteAsync($"tasks/{taskId}/blockers/{blockerTaskId}");

    /// <summary>
    /// Detaching and setting share the parent route and are told apart by DELETE versus PUT.
    /// </summary>
    public Task DetachFromParentAsync(Guid taskId) => _api.DeleteAsync($"tasks/{taskId}/parent");

    public Task SetParentAsync(Guid taskId, Guid parentTaskId) => _api.PutAsync($"tasks/{taskId}/parent", new ParentRequest(parentTaskId));
}
