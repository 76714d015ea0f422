/*
 * Wraps HttpTaskLinkService for ITaskLinkService. The single read, GetAsync, goes through
 * OfflineRead.GetAsync with the task's links key and a deferred server call, while blocker and
 * parent changes are forwarded unchanged.
 */
using Raltalix.Core.Interfaces; using Raltalix.Core.Models; using Raltalix.Client;
namespace Raltalix.Services.Offline;

/// <summary>
/// Related tasks read through to the cache offline; relationship changes go
/// straight to the server.
/// </summary>
public sealed class OfflineTaskLinkService : ITaskLinkService
{
    private readonly HttpTaskLinkService _inner;
    private readonly OfflineStore _store;
    private readonly OfflineState _state;

    public OfflineTaskLinkService(HttpTaskLinkService inner, OfflineStore store, OfflineState state)
    { _inner = inner; _store = store; _state = state; }

    public Task<TaskLinks> GetAsync(Guid taskId)
        => OfflineRead.GetAsync(_store, _state, OfflineRead.Links(taskId), () => _inner.GetAsync(taskId));

    /// <summary>
    /// These edits write nothing to the store, so cached TaskLinks for the tasks involved keep
    /// their earlier contents.
    /// </summary>
    public Task AddBlockerAsync(Guid taskId, Guid blockerTaskId) => _inner.AddBlockerAsync(taskId, blockerTaskId);
    public Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId) => _inner.RemoveBlockerAsync(taskId, blockerTaskId);
    public Task DetachFromParentAsync(Guid taskId) => _inner.DetachFromParentAsync(taskId);
    public Task SetParentAsync(Guid taskId, Guid parentTaskId) => _inner.SetParentAsync(taskId, parentTaskId);
}
