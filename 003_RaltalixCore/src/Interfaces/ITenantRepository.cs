/*
 * Tenant lookups that work outside any tenant scope. A tenant can be found by id, by a verified
 * domain, by a linked sign-in organization or by a pending e-mail invitation, so the company a
 * person belongs with can be found before any tenant is chosen.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Looks up and stores tenants, before there is a tenant scope to ask (see docs/multi-tenant.md, G-177).</summary>
public interface ITenantRepository
{
    Task<Tenant?> GetByIdAsync(Guid id);
    Task AddAsync(Tenant tenant);

    /// <summary>The company that has proved it owns this domain by its token in DNS (US-183). Null when nobody has
    /// verified it yet.</summary>
    Task<Tenant?> GetByVerifiedDomainAsync(string domain);

    /// <summary>The tenant whose admin has linked <paramref name="provider"/>'s <paramref name="organization"/> to it.
    /// See docs/tenants.md.</summary>
    Task<Tenant?> GetBySsoOrganizationAsync(string provider, string organization);

    /// <summary>The company that has invited <paramref name="email"/> to join it, if there is one. Read across every
    /// tenant: whoever is signing in may belong to none yet.</summary>
    Task<Tenant?> GetByEmailInvitationAsync(string email);
}
