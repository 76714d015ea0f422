/*
 * Manages the user's company over the API: the company and its SSO rule, its domains, linked SSO
 * organizations, invitations sent and received, and members' roles and active state. Each method
 * is one ApiClient call. String keys are percent-escaped into routes, while Guid ids go in as they
 * are.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Company management against the Raltalix API.</summary>
public sealed class HttpCompanyService(ApiClient api) : ICompanyService
{
    /// <summary>
    /// The response wraps the company, and the method returns its Company property, which is typed
    /// as nullable.
    /// </summary>
    public async Task<CompanyInfo?> GetMineAsync()
        => (await api.GetAsync<CompanyResponse>("company")).Company;

    /// <summary>
    /// bringData and convertSubscription pass unchanged in the body; the trailing ! only silences
    /// the nullable warning on the returned task.
    /// </summary>
    public Task<CompanyInfo> CreateAsync(string name, bool bringData,
        bool convertSubscription = false)
        => api.PostAsync<CompanyInfo>("company",
            new CreateCompanyRequest(name, bringData, convertSubscription))!;

    public Task RenameAsync(string name)
        => api.PutAsync("company/name", new RenameCompanyRequest(name));

    public Task SetRequireSsoAsync(bool required)
        => api.PutAsync("company/require-sso", new RequireSsoRequest(required));

    public Task<CompanyDomain> AddDomainAsync(string domain)
        => api.PostAsync<CompanyDomain>("company/domains", new AddDomainRequest(domain))!;

    /// <summary>
    /// The domain becomes a path segment, so it is escaped; verification uses the same segment.
    /// </summary>
    public Task RemoveDomainAsync(string domain)
        => api.DeleteAsync($"company/domains/{Uri.EscapeDataString(domain)}");

    public Task<CompanyDomain> VerifyDomainAsync(string domain)
        => api.PostAsync<CompanyDomain>(
            $"company/domains/{Uri.EscapeDataString(domain)}/verify", null)!;

    public Task<CompanySsoOrganization> LinkSsoOrganizationAsync(string provider, string organization)
        => api.PostAsync<CompanySsoOrganization>("company/sso-organizations",
            new SsoOrganizationRequest(provider, organization))!;

    /// <summary>
    /// Provider and organization are escaped separately, so a '/' inside either cannot split the
    /// path.
    /// </summary>
    public Task UnlinkSsoOrganizationAsync(string provider, string organization)
        => api.DeleteAsync($"company/sso-organizations/{Uri.EscapeDataString(provider)}/{Uri.EscapeDataString(organization)}");

    public async Task<InvitationResult> InviteAsync(string email)
        => (await api.PostAsync<InviteResponse>("company/invitations", new InviteRequest(email)))!.Result;

    public Task<List<PendingInvitation>> GetPendingInvitationsAsync()
        => api.GetAsync<List<PendingInvitation>>("company/invitations");

    /// <summary>
    /// Pending invitations are cancelled by escaped email address rather than by an id.
    /// </summary>
    public Task CancelInvitationAsync(string email)
        => api.DeleteAsync($"company/invitations/{Uri.EscapeDataString(email)}");

    public Task<List<CompanyMember>> GetMembersAsync()
        => api.GetAsync<List<CompanyMember>>("company/people");

    public Task SetRoleAsync(Guid userId, UserRole role)
        => api.PutAsync($"company/people/{userId}/role", new SetRoleRequest(role));

    public Task SetActiveAsync(Guid userId, bool active)
        => api.PutAsync($"company/people/{userId}/active", new SetActiveRequest(active));

    public Task TransferBoardsAsync(Guid fromUserId, Guid toUserId)
        => api.PostAsync($"company/people/{fromUserId}/transfer-boards",
            new TransferBoardsRequest(toUserId));

    /// <summary>
    /// These are invitations under me/, which AcceptInvitationAsync and DeclineInvitationAsync act
    /// on by id, unlike the company/invitations routes keyed by email.
    /// </summary>
    public Task<List<CompanyInvitation>> GetInvitationsAsync()
        => api.GetAsync<List<CompanyInvitation>>("me/invitations");

    public Task AcceptInvitationAsync(Guid invitationId, bool bringData)
        => api.PostAsync($"me/invitations/{invitationId}/accept",
            new AcceptInvitationRequest(bringData));

    public Task DeclineInvitationAsync(Guid invitationId)
        => api.PostAsync($"me/invitations/{invitationId}/decline", null);
}
