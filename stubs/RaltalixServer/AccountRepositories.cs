/*
 * Stand-in for the app's API server: users and plans over the in-memory store. Every account has
 * its own personal workspace on the free plan, and nothing here can change that: there is no
 * billing, so no workspace is ever paid or complimentary (only a test's own code sets Store.Plans).
 * The storage used is the bytes of the workspace's confirmed attachments.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public sealed class UserRepository(Store store) : IUserRepository
{
    public Task<User?> GetByIdAsync(Guid id)
    {
        lock (store.Gate)
            return Task.FromResult(store.User(id) is { } user ? Store.Copy(user) : null);
    }

    public Task SetLanguageAsync(Guid userId, string language) => Change(userId, u => u.Language = language);

    public Task SetPersonalBoardNameAsync(Guid userId, string? name) => Change(userId, u => u.PersonalBoardName = name);

    public Task<User?> GetByEmailAsync(string email)
    {
        lock (store.Gate)
            return Task.FromResult(store.Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase))
                is { } user ? Store.Copy(user) : null);
    }

    public Task<User?> GetBySsoAsync(string provider, string subjectId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Users.FirstOrDefault(u => u.SsoProvider == provider && u.SsoSubject == subjectId)
                is { } user ? Store.Copy(user) : null);
    }

    public Task AddAsync(User user)
    {
        lock (store.Gate)
            store.Users.Add(Store.Copy(user));
        return Task.CompletedTask;
    }

    private Task Change(Guid userId, Action<User> change)
    {
        lock (store.Gate)
            if (store.User(userId) is { } user)
                change(user);
        return Task.CompletedTask;
    }
}

public sealed class PlanRepository(Store store) : IPlanRepository
{
    public Task<TenantPlan> GetAsync(Guid tenantId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Plans.GetValueOrDefault(tenantId) ?? new TenantPlan(PlanKind.Free, null));
    }

    public Task<Guid> TenantOfUserAsync(Guid userId)
    {
        lock (store.Gate)
            return Task.FromResult(store.TenantOf(userId));
    }

    public Task<bool> IsManagedByAdminAsync(Guid userId) => Task.FromResult(false);

    public Task<Guid?> TenantOfBoardAsync(Guid boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Boards.FirstOrDefault(b => b.Id == boardId) is { } board
                ? store.TenantOf(board.OwnerUserId) : (Guid?)null);
    }

    public Task<Guid?> TenantOfTaskAsync(Guid taskId)
    {
        lock (store.Gate)
        {
            if (store.Tasks.FirstOrDefault(t => t.Id == taskId) is not { } task)
                return Task.FromResult<Guid?>(null);
            var owner = task.BoardId is { } boardId
                ? store.Boards.FirstOrDefault(b => b.Id == boardId)?.OwnerUserId ?? task.OwnerUserId
                : task.OwnerUserId;
            return Task.FromResult<Guid?>(store.TenantOf(owner));
        }
    }

    public Task<int> CountBoardsAsync(Guid tenantId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Boards.Count(b => b.DeletedAt is null && store.TenantOf(b.OwnerUserId) == tenantId));
    }

    public Task<long> StorageUsedAsync(Guid tenantId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Attachments
                .Where(a => a.Available && a.DeletedAt is null
                    && store.Tasks.FirstOrDefault(t => t.Id == a.Attachment.TaskId) is { } task && store.TenantOfTask(task) == tenantId)
                .Sum(a => a.Attachment.SizeBytes));
    }

    public Task<TenantKind> KindAsync(Guid tenantId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Tenants.TryGetValue(tenantId, out var tenant) ? tenant.Kind : TenantKind.Personal);
    }

    public Task<int> AssistantActionsAsync(Guid tenantId, DateOnly month)
    {
        lock (store.Gate)
            return Task.FromResult(store.AssistantActions.GetValueOrDefault((tenantId, month)));
    }

    public Task AddAssistantActionAsync(Guid tenantId, DateOnly month)
    {
        lock (store.Gate)
            store.AssistantActions[(tenantId, month)] = store.AssistantActions.GetValueOrDefault((tenantId, month)) + 1;
        return Task.CompletedTask;
    }
}
