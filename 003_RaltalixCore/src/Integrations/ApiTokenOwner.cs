using Raltalix.Core.Api;

namespace Raltalix.Core.Integrations;

/// <summary>Whose a presented token is, and what it may do.</summary>
public record ApiTokenOwner(Guid TokenId, Guid UserId, Guid TenantId, ApiTokenAccess Access);
