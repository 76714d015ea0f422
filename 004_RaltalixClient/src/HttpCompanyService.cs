/*
 * Maps each company operation to one call on the shared ApiClient. Company settings, email
 * domains, linked SSO organisations, outgoing invitations and members live under company/, while
 * invitations the signed-in user has received live under me/. Free-text values placed in a route,
 * such as domains, provider and organisation names and emails, are escaped with
 * Uri.EscapeDataString. Guids are interpolated directly, since their text form holds only hex
 * digits and dashes.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ICompanyService"/> that calls the self-hosted Raltalix server. The shape
/// counterpart of <c>SupabaseCompanyService</c>: same contract, never authorises anything itself.
/// </summary>
public sealed class HttpCompanyService : ICompanyService
{
    private readonly ApiClient _api;

    public HttpCompanyService(ApiClient api) => _api = api;

    /// <summary>
    /// The server wraps the company in a CompanyResponse, and only its Company is handed back to
    /// callers.
    /// </summary>
    public async Task<CompanyInfo> GetMineAsync()
        => (await _api.GetAsync<CompanyResponse>("company")).Company;

    public Task<CompanyInfo> CreateAsync(string name, bool bringData,
        bool convertSubscription = false)
        => _api.PostAsync<CompanyInfo>("company", new CreateCompanyRequest(name, bringData, convertSubscription));

    public Task RenameAsync(string name) => _api.PutAsync("company/name", new RenameCompanyRequest(name));

    public Task SetRequireSsoAsync(bool required) => _api.PutAsync("company/require-sso", new RequireSsoRequest(required));

    public Task<CompanyDomain> AddDomainAsync(string domain)
        => _api.PostAsync<CompanyDomain>("company/domains", new AddDomainRequest(domain));

    /// <summary>
    /// Escaping keeps a domain's characters from being read as route syntax, so the domain always
    /// fills exactly one segment.
    /// </summary>
    public Task RemoveDomainAsync(string domain) => _api.DeleteAsync($"company/domains/{Uri.EscapeDataString(domain)}");

    public Task<CompanyDomain> VerifyDomainAsync(string domain)
        => _api.PostAsync<CompanyDomain>($"company/domains/{Uri.EscapeDataString(domain)}/verify");

    public Task<CompanySsoOrganization> LinkSsoOrganizationAsync(string provider, string organization)
        => _api.PostAsync<CompanySsoOrganization>("company/sso-organizations", new SsoOrganizationRequest(provider, organization));

    /// <summary>
    /// Provider and organisation are escaped separately, so the route always has exactly two
    /// segments after sso-organizations, even when a name contains a slash.
    /// </summary>
    public Task UnlinkSsoOrganizationAsync(string provider, string organization)
        => _api.DeleteAsync($"company/sso-organizations/{Uri.EscapeDataString(provider)}/{Uri.EscapeDataString(organization)}");

    /// <summary>
    /// Only the reply's Result is returned, and any other fields of InviteResponse are dropped
    /// here.
    /// </summary>
    public async Task<InvitationResult> InviteAsync(string email)
        => (await _api.PostAsync<InviteResponse>("company/invitations", new InviteRequest(email))).Result;

    public Task<List<PendingInvitation>> GetPendingInvitationsAsync()
        => _api.GetAsync<List<PendingInvitation>>("company/invitations");

    /// <summary>
    /// The email is escaped, so characters such as @ reach the server as literal text inside the
    /// one segment.
    /// </summary>
    public Task CancelInvitationAsync(string email)
        => _api.DeleteAsync($"company/invitations/{Uri.EscapeDataString(email)}");

    public Task<List<CompanyMember>> GetMembersAsync() => _api.GetAsync<List<CompanyMember>>("company/people");

    public Task SetRoleAsync(Guid userId, UserRole role) => _api.PutAsync($"company/people/{userId}/role", new SetRoleRequest(role));

    public Task SetActiveAsync(Guid userId, bool active) => _api.PutAsync($"company/people/{userId}/active", new SetActiveRequest(active));

    /// <summary>
    /// The source member is in the route and the receiving member is in the body.
    /// </summary>
    public Task TransferBoardsAsync(Guid fromUserId, Guid toUserId)
        => _api.PostAsync($"company/people/{fromUserId}/transfer-boards", new TransferBoardsRequest(toUserId));

    /// <summary>
    /// Invitations sent to the signed-in user are addressed by Guid under me/, unlike the company's
    /// outgoing ones, which are addressed by email under company/invitations.
    /// </summary>
    public Task<List<CompanyInvitation>> GetInvitationsAsync() => _api.GetAsync<List<CompanyInvitation>>("me/invitations");

    public Task AcceptInvitationAsync(Guid invitationId, bool bringData)
        => _api.PostAsync($"me/invitations/{invitationId}/accept", new AcceptInvitationRequest(bringData));

    public Task DeclineInvitationAsync(Guid invitationId) => _api.PostAsync($"me/invitations/{invitationId}/decline");
}
