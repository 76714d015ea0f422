namespace Raltalix.Core.Interfaces;

/// <summary>
/// Only a hash of the feed token is stored, so lookups take the hash rather than the token itself.
/// </summary>
public interface ICalendarFeedRepository
{
    // Replaces the hash wholesale, so subscribing again cuts the old address off.
    Task SetAsync(Guid userId, string tokenHash);

    Task DeleteAsync(Guid userId);

    /// <summary>
    /// Tells whether the user has a subscription at present.
    /// </summary>
    Task<bool> ExistsAsync(Guid userId);

    // Which tenant-member the token belongs to.
    Task<(Guid TenantId, Guid UserId)?> FindUserAsync(string tokenHash);
}
