/*
 * Persists API tokens per user, storing each token by hash. It lists and counts a user's tokens,
 * adds and deletes them, resolves a presented hash to its live owner at a given time, and stamps
 * last use.
 */
using System;
using Raltalix.Core.Api;
using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

public interface IApiTokenRepository
{
    Task<List<ApiTokenInfo>> GetAllAsync(Guid userId);
    Task<int> CountAsync(Guid userId);

    /// <summary>
    /// The hash is passed apart from the token info, and it is what FindOwnerAsync later matches
    /// on.
    /// </summary>
    Task AddAsync(Guid userId, ApiTokenInfo token, string tokenHash);

    Task<bool> DeleteAsync(Guid userId, Guid tokenId);

    /// <summary>
    /// The live token whose hash is given, along with the user it acts as,
    /// as of <paramref name="nowUtc"/>.
    /// </summary>
    Task<ApiTokenOwner> FindOwnerAsync(string tokenHash, DateTime nowUtc);

    /// <summary>
    /// Records that the token was just used.
    /// </summary>
    Task TouchAsync(Guid tokenId, DateTime nowUtc);
}
