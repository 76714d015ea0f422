/*
 * Separates a personal tenant from an organization tenant.
 */
namespace Raltalix.Core.Enums;

public enum TenantKind
{
    Personal,
    Organization
}
