/*
 * Two outcomes; a default-initialized value reads as Invited, not EmailSent.
 */
namespace Raltalix.Core.Models;

public enum InvitationResult
{
    Invited,
    EmailSent,
}
