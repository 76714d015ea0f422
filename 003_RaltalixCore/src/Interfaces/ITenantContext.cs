/*
 * Exposes the current request's tenant id, read-only, for repositories that pick their schema from
 * it.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>Tells the database repositories which tenant (schema) the current request should talk to.
/// Populated at the start of the request (docs/multi-tenant.md).</summary>
public interface ITenantContext
{
    Guid TenantId { get; }
}
