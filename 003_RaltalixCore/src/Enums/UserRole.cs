/*
 * A user's role; Member is value 0 and so the enum's default.
 */
namespace Raltalix.Core.Enums;

public enum UserRole
{
    Member,
    Admin
}
