/*
 * Wraps HttpPeopleService to satisfy IPeopleService. Only the two people reads go through
 * OfflineRead.GetAsync, each given the store, the shared OfflineState, the board or task cache key
 * and a deferred server call that runs only if GetAsync invokes it. Every sharing, lookup and
 * invite call is forwarded to the wrapped service unchanged.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Client;

namespace Raltalix.Services.Offline;

/// <summary>
/// Board and task people read through to the cache offline; sharing and
/// invites go straight to the server.
/// </summary>
public sealed class OfflinePeopleService : IPeopleService
{
    private readonly HttpPeopleService _inner;
    private readonly OfflineStore _store;
    private readonly OfflineState _state;

    public OfflinePeopleService(HttpPeopleService inner, OfflineStore store, OfflineState state)
    {
        _inner = inner;
        _store = store;
        _state = state;
    }

    /// <summary>
    /// The key comes from the same OfflineRead.BoardPeople builder that OfflineCache.BoardPeople
    /// reads, so both look at one cached list.
    /// </summary>
    public Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId)
        => OfflineRead.GetAsync(_store, _state,
            OfflineRead.BoardPeople(boardId), () => _inner.GetBoardPeopleAsync(boardId));

    public Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId)
        => OfflineRead.GetAsync(_store, _state,
            OfflineRead.TaskPeople(taskId), () => _inner.GetTaskPeopleAsync(taskId));

    /// <summary>
    /// Kept under the fixed key OfflineCache.Colleagues reads.
    /// </summary>
    public Task<List<Person>> GetColleaguesAsync()
        => OfflineRead.GetAsync(_store, _state, "colleagues", () => _inner.GetColleaguesAsync());

    /// <summary>
    /// Nothing here writes to the store, so a share or unshare leaves the cached board and task
    /// people lists as they were.
    /// </summary>
    public Task ShareTaskAsync(Guid taskId, Guid userId, SharePermission permission)
        => _inner.ShareTaskAsync(taskId, userId, permission);

    public Task UnshareTaskAsync(Guid taskId, Guid userId)
        => _inner.UnshareTaskAsync(taskId, userId);

    public Task ShareBoardAsync(Guid boardId, Guid userId, SharePermission permission)
        => _inner.ShareBoardAsync(boardId, userId, permission);

    public Task UnshareBoardAsync(Guid boardId, Guid userId)
        => _inner.UnshareBoardAsync(boardId, userId);

    /// <summary>
    /// Email lookup and the invite listings below have no cache key, so they always need the server
    /// even though they only read.
    /// </summary>
    public Task<Person?> FindByEmailAsync(string email)
        => _inner.FindByEmailAsync(email);

    public Task<ShareInviteResult> InviteToTaskAsync(Guid taskId, string email, SharePermission permission)
        => _inner.InviteToTaskAsync(taskId, email, permission);

    public Task<List<PendingShare>> GetTaskInvitesAsync(Guid taskId)
        => _inner.GetTaskInvitesAsync(taskId);

    public Task CancelTaskInviteAsync(Guid taskId, string email)
        => _inner.CancelTaskInviteAsync(taskId, email);

    public Task<ShareInviteResult> InviteToBoardAsync(Guid boardId, string email, SharePermission permission)
        => _inner.InviteToBoardAsync(boardId, email, permission);

    public Task<List<PendingShare>> GetBoardInvitesAsync(Guid boardId)
        => _inner.GetBoardInvitesAsync(boardId);

    public Task CancelBoardInviteAsync(Guid boardId, string email)
        => _inner.CancelBoardInviteAsync(boardId, email);
}
