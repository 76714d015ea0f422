/*
 * User storage scoped to the current tenant. Lookups by id, e-mail or sign-in provider subject
 * return null when nothing in scope matches. The setters store the language and the personal board
 * name.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IUserRepository
{
    /// <summary>Null when missing from the scope in force — see <see cref="ITenantContext"/>.</summary>
    Task<User?> GetByIdAsync(Guid id);

    /// <summary>Stores the user's language, already checked by the service (G-154, docs/localization.md).</summary>
    Task SetLanguageAsync(Guid userId, string language);

    /// <summary>Stores the name of the user's personal board (docs/multi-tenant.md).</summary>
    Task SetPersonalBoardNameAsync(Guid userId, string name);

    /// <summary>Null when nobody has that e-mail in this tenant's scope (see docs/multi-tenant.md).</summary>
    Task<User?> GetByEmailAsync(string email);

    /// <summary>Null when nobody in this tenant's scope is linked to that provider and subject (see docs/auth.md).</summary>
    Task<User?> GetBySsoAsync(string provider, string subjectId);

    /// <summary>
    /// Stores a new user.
    /// </summary>
    Task AddAsync(User user);
}
