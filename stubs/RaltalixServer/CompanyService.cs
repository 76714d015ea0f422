/*
 * Stand-in for the app's API server: the company, as ICompanyService describes it, over the
 * in-memory store. Creating a company or accepting an invitation moves the person's account into
 * the company's workspace; without bringData their boards and personal board stay behind in the
 * workspace they leave. Only an admin of the company changes it. A deactivated member gets no new
 * tokens and loses the ones they had. The stand-in cannot ask DNS, so verifying a domain takes its
 * token as published. Nobody is e-mailed: an invitation to an address with an account is Invited
 * (it shows in that person's invitations), to one without is EmailSent (it shows once an account
 * with that e-mail exists).
 */
using System.Security.Cryptography;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class CompanyService(Store store, ICurrentUserContext current, IClock clock) : ICompanyService
{
    public Task<CompanyInfo?> GetMineAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.Tenants.GetValueOrDefault(Me.TenantId) is { Kind: TenantKind.Organization } tenant
                ? Info(tenant) : null);
    }

    public Task<CompanyInfo> CreateAsync(string name, bool bringData, bool convertSubscription = false)
    {
        lock (store.Gate)
        {
            var user = Me;
            RequireNoCompany(user);
            var tenant = new Tenant { Id = Guid.NewGuid(), Name = RequireName(name), Kind = TenantKind.Organization, CreatedAt = clock.UtcNow };
            store.Tenants[tenant.Id] = tenant;
            store.Companies[tenant.Id] = new CompanySettings();
            Join(user, tenant.Id, bringData);
            store.Roles[user.Id] = UserRole.Admin;
            return Task.FromResult(Info(tenant));
        }
    }

    public Task RenameAsync(string name)
    {
        lock (store.Gate)
            Company(admin: true).Tenant.Name = RequireName(name);
        return Task.CompletedTask;
    }

    public Task SetRequireSsoAsync(bool required)
    {
        lock (store.Gate)
            Company(admin: true).Settings.RequireSso = required;
        return Task.CompletedTask;
    }

    public Task<CompanyDomain> AddDomainAsync(string domain)
    {
        lock (store.Gate)
        {
            var (tenant, settings) = Company(admin: true);
            var name = domain?.Trim().TrimStart('@').ToLowerInvariant() ?? string.Empty;
            if (!name.Contains('.') || Uri.CheckHostName(name) != UriHostNameType.Dns)
                throw new DomainException(L.T("Informe um domínio válido, como empresa.com."));
            if (settings.Domains.FirstOrDefault(d => d.Domain == name) is { } existing)
                return Task.FromResult(existing);
            if (store.Companies.Any(c => c.Key != tenant.Id && c.Value.Domains.Any(d => d.Domain == name && d.IsVerified)))
                throw new DomainException(L.T("Esse domínio já pertence a outra empresa."));
            var added = new CompanyDomain(name, Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)), null);
            settings.Domains.Add(added);
            return Task.FromResult(added);
        }
    }

    public Task RemoveDomainAsync(string domain)
    {
        lock (store.Gate)
            Company(admin: true).Settings.Domains.Remove(Domain(domain));
        return Task.CompletedTask;
    }

    public Task<CompanyDomain> VerifyDomainAsync(string domain)
    {
        lock (store.Gate)
        {
            var (tenant, settings) = Company(admin: true);
            var claimed = Domain(domain);
            if (claimed.IsVerified)
                return Task.FromResult(claimed);
            if (store.Companies.Any(c => c.Key != tenant.Id && c.Value.Domains.Any(d => d.Domain == claimed.Domain && d.IsVerified)))
                throw new DomainException(L.T("Esse domínio já pertence a outra empresa."));
            var verified = claimed with { VerifiedAt = clock.UtcNow };
            settings.Domains[settings.Domains.IndexOf(claimed)] = verified;
            return Task.FromResult(verified);
        }
    }

    public Task<CompanySsoOrganization> LinkSsoOrganizationAsync(string provider, string organization)
    {
        lock (store.Gate)
        {
            var (tenant, settings) = Company(admin: true);
            if (!Auth.Providers.Contains(provider))
                throw new DomainException(L.T("Provedor de login desconhecido."));
            if (string.IsNullOrWhiteSpace(organization))
                throw new DomainException(L.T("Informe a organização."));
            organization = organization.Trim();
            if (settings.SsoOrganizations.FirstOrDefault(o => o.Provider == provider && o.Organization == organization) is { } existing)
                return Task.FromResult(existing);
            if (store.Companies.Any(c => c.Key != tenant.Id && c.Value.SsoOrganizations.Any(o => o.Provider == provider && o.Organization == organization)))
                throw new DomainException(L.T("Essa organização já está ligada a outra empresa."));
            var linked = new CompanySsoOrganization(provider, organization, $"{organization} ({provider})");
            settings.SsoOrganizations.Add(linked);
            return Task.FromResult(linked);
        }
    }

    public Task UnlinkSsoOrganizationAsync(string provider, string organization)
    {
        lock (store.Gate)
            if (Company(admin: true).Settings.SsoOrganizations.RemoveAll(o => o.Provider == provider && o.Organization == organization) == 0)
                throw new NotFoundException(L.T("Não encontrado."));
        return Task.CompletedTask;
    }

    public Task<InvitationResult> InviteAsync(string email)
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            if (email?.Trim() is not { } address || !address.Contains('@'))
                throw new DomainException(L.T("Informe um e-mail válido."));
            var account = store.Users.FirstOrDefault(u => string.Equals(u.Email, address, StringComparison.OrdinalIgnoreCase));
            if (account?.TenantId == tenant.Id)
                throw new DomainException(L.T("Essa pessoa já faz parte da empresa."));
            if (!store.CompanyInvites.Any(i => i.TenantId == tenant.Id && string.Equals(i.Email, address, StringComparison.OrdinalIgnoreCase)))
                store.CompanyInvites.Add(new CompanyInvite(Guid.NewGuid(), tenant.Id, address, current.UserId, clock.UtcNow));
            return Task.FromResult(account is null ? InvitationResult.EmailSent : InvitationResult.Invited);
        }
    }

    public Task<List<PendingInvitation>> GetPendingInvitationsAsync()
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            return Task.FromResult(store.CompanyInvites.Where(i => i.TenantId == tenant.Id).OrderBy(i => i.CreatedAt)
                .Select(i => new PendingInvitation(i.Email, i.CreatedAt)).ToList());
        }
    }

    public Task CancelInvitationAsync(string email)
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            if (store.CompanyInvites.RemoveAll(i => i.TenantId == tenant.Id && string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)) == 0)
                throw new NotFoundException(L.T("Não encontrado."));
        }
        return Task.CompletedTask;
    }

    public Task<List<CompanyMember>> GetMembersAsync()
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: false);
            return Task.FromResult(store.Users.Where(u => u.TenantId == tenant.Id).OrderBy(u => u.Name)
                .Select(u => new CompanyMember(u.Id, u.Name, u.Email, store.RoleOf(u.Id), store.Deactivated.Contains(u.Id),
                    store.Photos.GetValueOrDefault(u.Id)?.UpdatedAt,
                    store.Boards.Count(b => b.OwnerUserId == u.Id && b.DeletedAt is null)))
                .ToList());
        }
    }

    public Task SetRoleAsync(Guid userId, UserRole role)
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            var member = Member(tenant, userId);
            if (role != UserRole.Admin && store.RoleOf(member.Id) == UserRole.Admin
                && store.Users.Count(u => u.TenantId == tenant.Id && store.RoleOf(u.Id) == UserRole.Admin) == 1)
                throw new DomainException(L.T("A empresa precisa de pelo menos um administrador."));
            store.Roles[member.Id] = role;
        }
        return Task.CompletedTask;
    }

    public Task SetActiveAsync(Guid userId, bool active)
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            var member = Member(tenant, userId);
            if (member.Id == current.UserId)
                throw new DomainException(L.T("Você não pode desativar a si mesmo."));
            if (active)
                store.Deactivated.Remove(member.Id);
            else
            {
                store.Deactivated.Add(member.Id);
                store.SignOut(member.Id);
            }
        }
        return Task.CompletedTask;
    }

    public Task TransferBoardsAsync(Guid fromUserId, Guid toUserId)
    {
        lock (store.Gate)
        {
            var (tenant, _) = Company(admin: true);
            var from = Member(tenant, fromUserId);
            var to = Member(tenant, toUserId);
            if (from.Id == to.Id)
                throw new DomainException(L.T("Escolha outra pessoa para receber os quadros."));
            foreach (var board in store.Boards.Where(b => b.OwnerUserId == from.Id))
            {
                board.OwnerUserId = to.Id;
                board.UpdatedAt = clock.UtcNow;
            }
        }
        return Task.CompletedTask;
    }

    public Task<List<CompanyInvitation>> GetInvitationsAsync()
    {
        lock (store.Gate)
        {
            var user = Me;
            return Task.FromResult(store.CompanyInvites
                .Where(i => string.Equals(i.Email, user.Email, StringComparison.OrdinalIgnoreCase) && i.TenantId != user.TenantId
                    && store.Tenants.ContainsKey(i.TenantId))
                .OrderBy(i => i.CreatedAt)
                .Select(i => new CompanyInvitation(i.Id, store.Tenants[i.TenantId].Name, store.User(i.InvitedByUserId)?.Name ?? string.Empty, i.CreatedAt))
                .ToList());
        }
    }

    public Task AcceptInvitationAsync(Guid invitationId, bool bringData)
    {
        lock (store.Gate)
        {
            var user = Me;
            var invite = Invitation(user, invitationId);
            RequireNoCompany(user);
            Join(user, invite.TenantId, bringData);
            store.Roles.Remove(user.Id);
            store.CompanyInvites.Remove(invite);
        }
        return Task.CompletedTask;
    }

    public Task DeclineInvitationAsync(Guid invitationId)
    {
        lock (store.Gate)
            store.CompanyInvites.Remove(Invitation(Me, invitationId));
        return Task.CompletedTask;
    }

    private User Me => store.User(current.UserId)!;

    private void Join(User user, Guid tenantId, bool bringData)
    {
        if (!bringData)
            store.LeaveBehind(user, clock.UtcNow);
        user.TenantId = tenantId;
    }

    private void RequireNoCompany(User user)
    {
        if (store.Tenants.GetValueOrDefault(user.TenantId)?.Kind == TenantKind.Organization)
            throw new DomainException(L.T("Você já faz parte de uma empresa."));
    }

    /// <summary>The caller's company; with admin, only for one of its admins.</summary>
    private (Tenant Tenant, CompanySettings Settings) Company(bool admin)
    {
        var user = Me;
        if (store.Tenants.GetValueOrDefault(user.TenantId) is not { Kind: TenantKind.Organization } tenant)
            throw new DomainException(L.T("Você não faz parte de uma empresa."));
        if (admin && store.RoleOf(user.Id) != UserRole.Admin)
            throw new UnauthorizedAccessException(L.T("Só quem administra a empresa pode fazer isso."));
        return (tenant, store.Companies[tenant.Id]);
    }

    private CompanyInfo Info(Tenant tenant)
    {
        var settings = store.Companies[tenant.Id];
        return new CompanyInfo(tenant.Id, tenant.Name, store.RoleOf(current.UserId) == UserRole.Admin, [.. settings.Domains],
            settings.RequireSso, [.. settings.SsoOrganizations]);
    }

    private CompanyDomain Domain(string domain) =>
        Company(admin: true).Settings.Domains.FirstOrDefault(d => string.Equals(d.Domain, domain?.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw new NotFoundException(L.T("Não encontrado."));

    private User Member(Tenant tenant, Guid userId) =>
        store.Users.FirstOrDefault(u => u.Id == userId && u.TenantId == tenant.Id) ?? throw new NotFoundException(L.T("Não encontrado."));

    private CompanyInvite Invitation(User user, Guid invitationId) =>
        store.CompanyInvites.FirstOrDefault(i => i.Id == invitationId && string.Equals(i.Email, user.Email, StringComparison.OrdinalIgnoreCase))
            ?? throw new NotFoundException(L.T("Não encontrado."));

    private static string RequireName(string name) =>
        string.IsNullOrWhiteSpace(name) ? throw new DomainException(L.T("Informe o nome da empresa.")) : name.Trim();
}
