/*
 * Exercises account flows end to end through the client against an in-process server. It covers
 * creating a company, claiming and verifying an email domain, inviting people with and without
 * accounts, accepting an invitation as a second user, changing a password and sending feedback.
 */
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Models;

namespace Raltalix.Tests.Server;

public class AccountTests
{
    [Fact]
    public async Task CompanyCreateClaimDomainAndInviteRoundTrip()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        await using var bia = await c.OtherAsync("Bia", "bia@example.com");
        var companies = new HttpCompanyService(c.Api);
        var biaCompanies = new HttpCompanyService(bia.Api);

        // The creator becomes admin, and their tenant id becomes the company's id.
        var company = await companies.CreateAsync("Obras Ana", bringData: true);
        Assert.True(company.IsAdmin);
        Assert.Equal((company.Id, nameof(UserRole.Admin)), ((await c.Account.GetMeAsync()).TenantId, (await c.Account.GetMeAsync()).Role));

        // The domain comes back lowercased and unverified, and its TXT record value is a fixed
        // prefix followed by the verification token.
        var domain = await companies.AddDomainAsync("ObrasAna.com.br");
        Assert.Equal(("obrasana.com.br", false), (domain.Domain, domain.IsVerified));
        Assert.Equal("raltalix-verificacao=" + domain.VerificationToken, (await companies.GetMineAsync()).Domains.Single().TxtRecord);
        Assert.True((await companies.VerifyDomainAsync("obrasana.com.br")).IsVerified);

        // An address that already has an account gets an in-app invitation, and an unknown one
        // gets an email. Both stay pending until accepted.
        Assert.Equal(InvitationResult.Invited, await companies.InviteAsync("bia@example.com"));
        Assert.Equal(InvitationResult.EmailSent, await companies.InviteAsync("caio@example.com"));
        Assert.Equal(["bia@example.com", "caio@example.com"], (await companies.GetPendingInvitationsAsync()).Select(i => i.Email));

        var invitation = Assert.Single(await biaCompanies.GetInvitationsAsync());
        Assert.Equal(("Obras Ana", "Ana"), (invitation.CompanyName, invitation.InvitedBy));
        // With bringData false the second user's own boards are not carried over, so they see no
        // boards, and their tenant switches to the company.
        await biaCompanies.AcceptInvitationAsync(invitation.Id, bringData: false);
        Assert.Empty(await bia.BoardQueries.GetBoardsAsync());
        Assert.Equal(company.Id, (await bia.Account.GetMeAsync()).TenantId);
        var members = await companies.GetMembersAsync();
        Assert.Equal([("Ana", UserRole.Admin), ("Bia", UserRole.Member)], members.Select(m => (m.Name, m.Role)));
        // Accepting removes that invitation from the pending list.
        Assert.Equal(["caio@example.com"], (await companies.GetPendingInvitationsAsync()).Select(i => i.Email));
        // A plain member may not rename the company.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => biaCompanies.RenameAsync("Outra"));
    }

    [Fact]
    public async Task PasswordChangeNeedsTheCurrentPassword()
    {
        await using var c = await StandInConnection.SignedUpAsync();

        await Assert.ThrowsAsync<DomainException>(() => c.Account.ChangePasswordAsync("errada123", "novasenha1"));
        await c.Account.ChangePasswordAsync("segredo123", "novasenha1");
        // Signing in through separate sessions shows that the change reached the stored password,
        // not just the current session.
        await c.SessionFrom(null).SignInAsync("ana@example.com", "novasenha1");
        await Assert.ThrowsAsync<DomainException>(() => c.SessionFrom(null).SignInAsync("ana@example.com", "segredo123"));
    }

    [Fact]
    public async Task FeedbackWithoutTextIsRefused()
    {
        await using var c = await StandInConnection.SignedUpAsync();

        // Text made only of spaces is refused.
        await Assert.ThrowsAsync<DomainException>(() => c.Account.SendFeedbackAsync(new FeedbackRequest(FeedbackKind.Problem, "  ", "1.0", "linux")));
        await c.Account.SendFeedbackAsync(new FeedbackRequest(FeedbackKind.Idea, "Modo escuro", "1.0", "linux"));
    }
}
