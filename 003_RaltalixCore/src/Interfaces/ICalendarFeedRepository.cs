/*
 * Keeps one calendar-feed token hash per user and resolves a hash back to its user and tenant.
 */
namespace Raltalix.Core.Interfaces;

public interface ICalendarFeedRepository
{
    Task SetAsync(Guid userId, string tokenHash);
    Task DeleteAsync(Guid userId);
    Task<bool> ExistsAsync(Guid userId);
    Task<(Guid userId, Guid tenantId)?> FindUserAsync(string tokenHash);
}
