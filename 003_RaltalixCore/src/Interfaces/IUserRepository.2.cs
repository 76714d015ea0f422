using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Ações de usuários.
/// </summary>
/// <remarks>
/// As buscas "By" servem ao pré-login/provisionamento: o solicitante é
/// anônimo ou acabou de se cadastrar, e ainda não há um contexto de tenant.
/// </remarks>
public interface IUserRepository
{
    /// <summary>
    /// Not scoped by a tenant, so a caller must check it shares a tenant with this user.
    /// </summary>
    Task<User?> GetByIdAsync(Guid id);
    Task SetLanguageAsync(Guid userId, string language);
    Task<User?> GetByEmailAsync(string email);
    /// <summary>
    /// The pair of provider and subject identifies the user; a subject alone may repeat across
    /// providers.
    /// </summary>
    Task<User?> GetBySsoAsync(string provider, string subjectId);
    Task AddAsync(User user);
}
