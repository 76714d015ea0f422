/*
 * Gives the id of the user the current call acts for.
 */
namespace Raltalix.Core.Interfaces;

public interface ICurrentUserContext
{
    Guid UserId { get; }
}
