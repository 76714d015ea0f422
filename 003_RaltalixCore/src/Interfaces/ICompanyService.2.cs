/*
 * Company administration: creating and renaming a company, requiring SSO, adding and verifying
 * domains, linking SSO organizations, and managing members' roles and active state. Sent
 * invitations are addressed by email, while CompanyInvitation entries are accepted or declined by
 * their id.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ICompanyService
{
    Task<CompanyInfo> GetMineAsync();
    /// <summary>
    /// The same bringData flag is taken again by AcceptInvitationAsync.
    /// </summary>
    Task<CompanyInfo> CreateAsync(string name, bool bringData, bool convertSubscription = false);

    Task RenameAsync(string name);
    Task SetRequireSsoAsync(bool required);
    Task<CompanyDomain> AddDomainAsync(string domain);
    Task RemoveDomainAsync(string domain);
    Task<CompanyDomain> VerifyDomainAsync(string domain);
    Task<CompanySsoOrganization> LinkSsoOrganizationAsync(string provider, string organization);
    Task UnlinkSsoOrganizationAsync(string provider, string organization);

    Task<InvitationResult> InviteAsync(string email);
    Task<List<PendingInvitation>> GetPendingInvitationsAsync();
    Task CancelInvitationAsync(string email);

    Task<List<CompanyMember>> GetMembersAsync();
    /// <summary>
    /// A role is only Member or Admin, per UserRole.
    /// </summary>
    Task SetRoleAsync(Guid userId, UserRole role);
    Task SetActiveAsync(Guid userId, bool active);

    // Hands one employee's boards to another in the same company.
    Task TransferBoardsAsync(Guid fromUserId, Guid toUserId);

    Task<List<CompanyInvitation>> GetInvitationsAsync();
    Task AcceptInvitationAsync(Guid invitationId, bool bringData);
    Task DeclineInvitationAsync(Guid invitationId);
}
