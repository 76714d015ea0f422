/*
 * Stand-in for the app's API server: the people directory and the shares behind Core's
 * PeopleService. A task's or board's people are only read, and a share only given, on something
 * the person may see; anyone with an account can be found by e-mail. Colleagues are the people of
 * the same workspace and those one shares something with, either way. An invitation to an address
 * that has an account shares at once; otherwise it waits for an account with that e-mail (see
 * Store.TakeInvites). Sharing a board, inviting to it and removing others from it take owner or
 * edit access; anyone may leave. No mail leaves the stand-in.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class PeopleRepository(Store store, ICurrentUserContext user) : IPeopleRepository
{
    public Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.TaskPeople(store.Tasks.FirstOrDefault(t => t.Id == taskId && store.CanSee(user.UserId, t))
                ?? throw new NotFoundException(L.T("Tarefa não encontrada."))));
    }

    public Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.BoardPeople(store.Boards.FirstOrDefault(b => b.Id == boardId && store.CanSee(user.UserId, b))
                ?? throw new NotFoundException(L.T("Quadro não encontrado."))));
    }

    public Task<Person?> FindByEmailAsync(string email)
    {
        lock (store.Gate)
            return Task.FromResult(store.Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase))
                is { } found ? new Person(found.Id, found.Name, found.Email) : null);
    }

    public Task<List<Person>> GetColleaguesAsync()
    {
        lock (store.Gate)
            return Task.FromResult(Colleagues().OrderBy(u => u.Name).Select(u => new Person(u.Id, u.Name, u.Email)).ToList());
    }

    public Task<bool> CanSeeAsync(Guid userId)
    {
        lock (store.Gate)
            return Task.FromResult(userId == user.UserId || Colleagues().Any(u => u.Id == userId));
    }

    private IEnumerable<User> Colleagues()
    {
        var tenant = store.TenantOf(user.UserId);
        var ids = store.Boards.Where(b => store.CanSee(user.UserId, b)).SelectMany(store.BoardPeople)
            .Concat(store.Tasks.Where(t => store.CanSee(user.UserId, t)).SelectMany(store.TaskPeople))
            .Select(p => p.UserId).ToHashSet();
        return store.Users.Where(u => u.Id != user.UserId && (u.TenantId == tenant || ids.Contains(u.Id)));
    }
}

public sealed class ShareRepository(Store store, ICurrentUserContext user, IClock clock) : IShareRepository
{
    public Task<List<Share>> GetSharesForResourceAsync(ShareResourceType resourceType, Guid resourceId)
    {
        lock (store.Gate)
        {
            Require(resourceType, resourceId);
            return Task.FromResult(store.Shares.Where(s => s.ResourceType == resourceType && s.ResourceId == resourceId).ToList());
        }
    }

    public Task<List<Share>> GetSharedWithMeAsync(ShareResourceType resourceType)
    {
        lock (store.Gate)
            return Task.FromResult(store.Shares.Where(s => s.ResourceType == resourceType && s.SharedWithUserId == user.UserId).ToList());
    }

    /// <summary>A second share with the same person changes the permission of the first.</summary>
    public Task<Share> ShareAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId, SharePermission permission)
    {
        lock (store.Gate)
        {
            RequireManage(resourceType, resourceId);
            if (store.User(sharedWithUserId) is null)
                throw new NotFoundException(L.T("Pessoa não encontrada."));
            return Task.FromResult(Put(resourceType, resourceId, sharedWithUserId, permission));
        }
    }

    public Task RevokeAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId)
    {
        lock (store.Gate)
        {
            if (sharedWithUserId == user.UserId) Require(resourceType, resourceId);
            else RequireManage(resourceType, resourceId);
            store.Shares.RemoveAll(s => s.ResourceType == resourceType && s.ResourceId == resourceId && s.SharedWithUserId == sharedWithUserId);
        }
        return Task.CompletedTask;
    }

    /// <summary>Whether anything changed (a new invitation or another permission), and the task's title or board's name.</summary>
    public Task<(bool granted, string email)> InviteEmailAsync(ShareResourceType resourceType, Guid resourceId, string email, SharePermission permission)
    {
        lock (store.Gate)
        {
            var name = RequireManage(resourceType, resourceId);
            if (store.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)) is { } account)
            {
                Put(resourceType, resourceId, account.Id, permission);
                return Task.FromResult((true, name));
            }
            var pending = Pending(resourceType, resourceId).FirstOrDefault(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));
            if (pending?.Permission == permission)
                return Task.FromResult((false, name));
            if (pending is not null)
                store.Invites.Remove(pending);
            store.Invites.Add(new PendingInvite(resourceType, resourceId, email, permission, pending?.CreatedAt ?? clock.UtcNow));
            return Task.FromResult((true, name));
        }
    }

    public Task<List<PendingShare>> GetPendingAsync(ShareResourceType resourceType, Guid resourceId)
    {
        lock (store.Gate)
        {
            Require(resourceType, resourceId);
            return Task.FromResult(Pending(resourceType, resourceId).OrderBy(i => i.CreatedAt)
                .Select(i => new PendingShare(i.Email, i.Permission, i.CreatedAt)).ToList());
        }
    }

    public Task CancelPendingAsync(ShareResourceType resourceType, Guid resourceId, string email)
    {
        lock (store.Gate)
        {
            Require(resourceType, resourceId);
            store.Invites.RemoveAll(i => i.ResourceType == resourceType && i.ResourceId == resourceId
                && string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));
        }
        return Task.CompletedTask;
    }

    private IEnumerable<PendingInvite> Pending(ShareResourceType resourceType, Guid resourceId) =>
        store.Invites.Where(i => i.ResourceType == resourceType && i.ResourceId == resourceId);

    private Share Put(ShareResourceType resourceType, Guid resourceId, Guid userId, SharePermission permission)
    {
        var index = store.Shares.FindIndex(s => s.ResourceType == resourceType && s.ResourceId == resourceId && s.SharedWithUserId == userId);
        var share = index >= 0
            ? store.Shares[index] with { Permission = permission }
            : new Share(Guid.NewGuid(), resourceType, resourceId, userId, permission, clock.UtcNow);
        if (index >= 0) store.Shares[index] = share;
        else store.Shares.Add(share);
        return share;
    }

    /// <summary>As Require, and a board only for its owner or someone who may edit it.</summary>
    private string RequireManage(ShareResourceType resourceType, Guid resourceId)
    {
        var name = Require(resourceType, resourceId);
        if (resourceType == ShareResourceType.Board
            && store.AccessTo(user.UserId, store.Boards.First(b => b.Id == resourceId)) == AccessLevel.View)
            throw new UnauthorizedAccessException(L.T("Você não tem permissão para isso."));
        return name;
    }

    /// <summary>The task's title or the board's name, when the person may see it.</summary>
    private string Require(ShareResourceType resourceType, Guid resourceId) => resourceType == ShareResourceType.Task
        ? store.Tasks.FirstOrDefault(t => t.Id == resourceId && store.CanSee(user.UserId, t))?.Title
            ?? throw new NotFoundException(L.T("Tarefa não encontrada."))
        : store.Boards.FirstOrDefault(b => b.Id == resourceId && store.CanSee(user.UserId, b))?.Name
            ?? throw new NotFoundException(L.T("Quadro não encontrado."));
}
