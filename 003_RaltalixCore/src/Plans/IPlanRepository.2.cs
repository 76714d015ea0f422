using Raltalix.Core.Enums;

namespace Raltalix.Core.Plans;

/// <summary>
/// Answers plan and limit questions by tenant.
/// </summary>
public interface IPlanRepository
{
    Task<TenantPlan> GetAsync(Guid tenantId);
    /// <summary>Resolve o tenant a partir do usuário.</summary>
    Task<Guid> TenantOfUserAsync(Guid userId);
    /// <summary>Se o usuário é gerido por um admin de tenant.</summary>
    Task<bool> IsManagedByAdminAsync(Guid userId);
    /// <summary>Tenant dono do board/tarefa.</summary>
    Task<Guid?> TenantOfBoardAsync(Guid boardId);
    /// <summary>
    /// Null when the task has no tenant, for example when the id is unknown.
    /// </summary>
    Task<Guid?> TenantOfTaskAsync(Guid taskId);
    Task<int> CountBoardsAsync(Guid tenantId);
    /// <summary>
    /// Reported as a long so large storage totals do not overflow.
    /// </summary>
    Task<long> StorageUsedAsync(Guid tenantId);
    Task<TenantKind> KindAsync(Guid tenantId);
}
