/*
 * Stand-in for the app's API server: API tokens and calendar feed tokens over the in-memory
 * store, each kept only as its hash. A token is live until its expiry, while its person may still
 * sign in.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public sealed class ApiTokenRepository(Store store) : IApiTokenRepository
{
    public Task<List<ApiTokenInfo>> GetAllAsync(Guid userId)
    {
        lock (store.Gate)
            return Task.FromResult(store.ApiTokens.Where(t => t.UserId == userId).OrderBy(t => t.Info.CreatedAt).Select(t => t.Info).ToList());
    }

    public Task<int> CountAsync(Guid userId)
    {
        lock (store.Gate)
            return Task.FromResult(store.ApiTokens.Count(t => t.UserId == userId));
    }

    public Task AddAsync(Guid userId, ApiTokenInfo token, string tokenHash)
    {
        lock (store.Gate)
            store.ApiTokens.Add(new StoredApiToken(userId, token, tokenHash));
        return Task.CompletedTask;
    }

    public Task<bool> DeleteAsync(Guid userId, Guid tokenId)
    {
        lock (store.Gate)
            return Task.FromResult(store.ApiTokens.RemoveAll(t => t.UserId == userId && t.Info.Id == tokenId) > 0);
    }

    /// <summary>Null when no live token has that hash.</summary>
    public Task<ApiTokenOwner> FindOwnerAsync(string tokenHash, DateTime nowUtc)
    {
        lock (store.Gate)
            return Task.FromResult(store.ApiTokens.FirstOrDefault(t => t.Hash == tokenHash && (t.Info.ExpiresAt is not { } expires || expires > nowUtc)
                    && store.User(t.UserId) is not null && !store.Deactivated.Contains(t.UserId))
                is { } token ? new ApiTokenOwner(token.Info.Id, token.UserId, store.TenantOf(token.UserId), token.Info.Access) : null!);
    }

    public Task TouchAsync(Guid tokenId, DateTime nowUtc)
    {
        lock (store.Gate)
        {
            var index = store.ApiTokens.FindIndex(t => t.Info.Id == tokenId);
            if (index >= 0)
                store.ApiTokens[index] = store.ApiTokens[index] with { Info = store.ApiTokens[index].Info with { LastUsedAt = nowUtc } };
        }
        return Task.CompletedTask;
    }
}

public sealed class CalendarFeedRepository(Store store) : ICalendarFeedRepository
{
    public Task SetAsync(Guid userId, string tokenHash)
    {
        lock (store.Gate)
            store.CalendarFeeds[userId] = tokenHash;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Guid userId)
    {
        lock (store.Gate)
            store.CalendarFeeds.Remove(userId);
        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(Guid userId)
    {
        lock (store.Gate)
            return Task.FromResult(store.CalendarFeeds.ContainsKey(userId));
    }

    public Task<(Guid userId, Guid tenantId)?> FindUserAsync(string tokenHash)
    {
        lock (store.Gate)
            return Task.FromResult(store.CalendarFeeds.FirstOrDefault(f => f.Value == tokenHash) is { Value: not null } feed
                ? (feed.Key, store.TenantOf(feed.Key)) : ((Guid, Guid)?)null);
    }
}
