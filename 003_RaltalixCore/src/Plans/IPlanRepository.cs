/*
 * Reads what plan limits are checked against: a tenant's plan and kind, and which tenant owns a
 * user, board or task. It also reads board and storage usage and monthly assistant action counts.
 */
using Raltalix.Core.Enums;

namespace Raltalix.Core.Plans;

public interface IPlanRepository
{
    Task<TenantPlan> GetAsync(Guid tenantId);
    /// <summary>The workspace this user belongs to — personal if they have none.</summary>
    Task<Guid> TenantOfUserAsync(Guid userId);
    /// <summary>True when this user's account is managed by an administrator.</summary>
    Task<bool> IsManagedByAdminAsync(Guid userId);
    /// <summary>The workspace a board or task belongs to — null if it is gone.</summary>
    Task<Guid?> TenantOfBoardAsync(Guid boardId);
    Task<Guid?> TenantOfTaskAsync(Guid taskId);
    /// <summary>How many boards are not archived.</summary>
    Task<int> CountBoardsAsync(Guid tenantId);
    /// <summary>Bytes of attachments, comment files and thumbnails. AI-edit
    /// results are not counted — they are derived and freed before this is quoted.</summary>
    Task<long> StorageUsedAsync(Guid tenantId);
    Task<TenantKind> KindAsync(Guid tenantId);
    /// <summary>
    /// Counts are kept per tenant and month, so reading and adding must pass the same DateOnly for
    /// a given month.
    /// </summary>
    Task<int> AssistantActionsAsync(Guid tenantId, DateOnly month);
    Task AddAssistantActionAsync(Guid tenantId, DateOnly month);
}
