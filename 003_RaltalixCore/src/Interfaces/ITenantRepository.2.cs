using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Informações de um tenant — por id, domínio verificado, organização de SSO ou convite.
/// </summary>
/// <remarks>
/// As buscas "By" servem ao pré-login/provisionamento: o solicitante é
/// anônimo ou acabou de se cadastrar, e ainda não há um contexto de tenant.
/// </remarks>
public interface ITenantRepository
{
    /// <summary>
    /// Not scoped by a tenant context; the "By" lookups run before one exists.
    /// </summary>
    Task<Tenant?> GetByIdAsync(Guid id);
    Task AddAsync(Tenant tenant);
    Task<Tenant?> GetByVerifiedDomainAsync(string domain);
    Task<Tenant?> GetBySsoOrganizationAsync(string provider, string organization);
    /// <summary>
    /// Returns null when no invitation matches, so the signup goes on without a tenant.
    /// </summary>
    Task<Tenant?> GetByEmailInvitationAsync(string email);
}
