/*
 * Owner-side administration of the caller's own company: creating and renaming it, claiming and
 * verifying domains by DNS token, linking identity-provider organizations, inviting people, and
 * managing members' roles, sign-in and boards. The invitee's side is here too: listing the
 * invitations addressed to them, then accepting with or without their data, or declining. Claiming
 * a domain takes two steps: AddDomainAsync hands back the token to publish as a TXT record, and
 * VerifyDomainAsync later looks for it.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Actions a company owner performs on their own company: its name, its domains and who may be in it.
///
/// The company is always the one the caller belongs to — there is no way here to name any other.</summary>
public interface ICompanyService
{
    /// <summary>The caller's company, or null when they belong to none.</summary>
    Task<CompanyInfo?> GetMineAsync();

    /// <summary>Creates a company of the caller's own. <paramref name="bringData"/> carries along the caller's
    /// personal boards, columns and tasks, so the company starts from what the caller already had instead of an empty
    /// board.</summary>
    /// <param name="convertSubscription">Converts the caller's existing personal subscription into a company one (see
    /// docs/pricing.md). Ignored unless they really have one.</param>
    Task<CompanyInfo> CreateAsync(string name, bool bringData, bool convertSubscription = false);

    /// <summary>Renames the caller's company.</summary>
    Task RenameAsync(string name);

    /// <summary>Whether someone whose e-mail is in a verified domain of the company must sign in through single
    /// sign-on instead of with a password.</summary>
    Task SetRequireSsoAsync(bool required);

    /// <summary>Claims a domain for the company: its TXT record must show the token handed back here for it to be
    /// proved.</summary>
    Task<CompanyDomain> AddDomainAsync(string domain);

    /// <summary>
    /// Domains are named by their string throughout, so removing one needs nothing from
    /// AddDomainAsync beyond the domain itself.
    /// </summary>
    Task RemoveDomainAsync(string domain);

    /// <summary>Asks DNS whether the domain's token is there, and marks the domain verified when it is. Keeps the
    /// reason a check failed, so the screen can say why.</summary>
    Task<CompanyDomain> VerifyDomainAsync(string domain);

    /// <summary>Links the organization of an identity provider to this company: somebody who signs in through that
    /// organization is taken for a colleague of this company.</summary>
    Task<CompanySsoOrganization> LinkSsoOrganizationAsync(string provider, string organization);

    /// <summary>
    /// Names the link by the same provider and organization pair that LinkSsoOrganizationAsync was
    /// given.
    /// </summary>
    Task UnlinkSsoOrganizationAsync(string provider, string organization);

    /// <summary>Invites someone to the company. Failing says why, and invites nobody.</summary>
    Task<InvitationResult> InviteAsync(string email);

    Task<List<PendingInvitation>> GetPendingInvitationsAsync();
    /// <summary>
    /// Pending invitations are keyed by e-mail, so cancelling one needs only the address that was
    /// invited.
    /// </summary>
    Task CancelInvitationAsync(string email);

    Task<List<CompanyMember>> GetMembersAsync();

    /// <summary>Grants or removes administration.</summary>
    Task SetRoleAsync(Guid userId, UserRole role);

    /// <summary>Sets whether a member may sign in. The member is never removed — their data stays, to be handed
    /// over.</summary>
    Task SetActiveAsync(Guid userId, bool active);

    /// <summary>
    /// Names both members by user id: the boards of fromUserId go to toUserId.
    /// </summary>
    Task TransferBoardsAsync(Guid fromUserId, Guid toUserId);

    /// <summary>Invitations addressed to the caller's e-mail.</summary>
    Task<List<CompanyInvitation>> GetInvitationsAsync();

    /// <summary>Accepts one: the account joins the company, <paramref name="bringData"/> deciding whether what it made
    /// comes along as company boards.</summary>
    Task AcceptInvitationAsync(Guid invitationId, bool bringData);

    /// <summary>Declines one.</summary>
    Task DeclineInvitationAsync(Guid invitationId);
}
