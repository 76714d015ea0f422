/*
 * Stand-in for the app's API server: company routes, served by the stand-in's CompanyService.
 * Domains, organizations and e-mails come escaped in the route, one segment each.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Company
{
    public static void MapCompany(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("company", async (ICompanyService companies) => new CompanyResponse((await companies.GetMineAsync())!));
        v1.MapPost("company", (CreateCompanyRequest body, ICompanyService companies) =>
            companies.CreateAsync(body.Name, body.BringData, body.ConvertSubscription));
        v1.MapPut("company/name", (RenameCompanyRequest body, ICompanyService companies) => companies.RenameAsync(body.Name));
        v1.MapPut("company/require-sso", (RequireSsoRequest body, ICompanyService companies) => companies.SetRequireSsoAsync(body.Required));

        v1.MapPost("company/domains", (AddDomainRequest body, ICompanyService companies) => companies.AddDomainAsync(body.Domain));
        v1.MapDelete("company/domains/{domain}", (string domain, ICompanyService companies) => companies.RemoveDomainAsync(domain));
        v1.MapPost("company/domains/{domain}/verify", (string domain, ICompanyService companies) => companies.VerifyDomainAsync(domain));

        v1.MapPost("company/sso-organizations", (SsoOrganizationRequest body, ICompanyService companies) =>
            companies.LinkSsoOrganizationAsync(body.Provider, body.Organization));
        v1.MapDelete("company/sso-organizations/{provider}/{organization}", (string provider, string organization, ICompanyService companies) =>
            companies.UnlinkSsoOrganizationAsync(provider, organization));

        v1.MapPost("company/invitations", async (InviteRequest body, ICompanyService companies) =>
            new InviteResponse(await companies.InviteAsync(body.Email)));
        v1.MapGet("company/invitations", (ICompanyService companies) => companies.GetPendingInvitationsAsync());
        v1.MapDelete("company/invitations/{email}", (string email, ICompanyService companies) => companies.CancelInvitationAsync(email));

        v1.MapGet("company/people", (ICompanyService companies) => companies.GetMembersAsync());
        v1.MapPut("company/people/{userId:guid}/role", (Guid userId, SetRoleRequest body, ICompanyService companies) =>
            companies.SetRoleAsync(userId, body.Role));
        v1.MapPut("company/people/{userId:guid}/active", (Guid userId, SetActiveRequest body, ICompanyService companies) =>
            companies.SetActiveAsync(userId, body.Active));
        v1.MapPost("company/people/{userId:guid}/transfer-boards", (Guid userId, TransferBoardsRequest body, ICompanyService companies) =>
            companies.TransferBoardsAsync(userId, body.ToUserId));

        v1.MapGet("me/invitations", (ICompanyService companies) => companies.GetInvitationsAsync());
        v1.MapPost("me/invitations/{id:guid}/accept", (Guid id, AcceptInvitationRequest body, ICompanyService companies) =>
            companies.AcceptInvitationAsync(id, body.BringData));
        v1.MapPost("me/invitations/{id:guid}/decline", (Guid id, ICompanyService companies) => companies.DeclineInvitationAsync(id));
    }
}
