/*
 * Exposes only the acting person's id, read-only, so code that needs to know who is acting can
 * depend on it without being able to change it.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>The person on whose behalf the current work is being done.
///
/// Nothing here decides who that is and nothing here changes it: the API reads it from the cookie or the bearer token,
/// and a test sets it directly. Keeping it out of <see cref="ITenantContext"/> is what lets a single request act as a
/// person and stay inside a company account at once. See docs/auth.md.</summary>
public interface ICurrentUserContext
{
    Guid UserId { get; }
}
