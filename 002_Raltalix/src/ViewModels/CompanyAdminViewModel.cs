/*
 * The company admin. Without a company it offers to create one (with or without the person's
 * boards); with one it shows the company, and to its admins the settings: the name, whether sign-in
 * must go through the company's SSO, the e-mail domains (added, verified through their DNS record,
 * removed), the linked SSO organisations, invitations by e-mail (pending ones can be cancelled)
 * and the members (role, deactivation, handing their boards to someone else). Every change goes
 * to the server first; a refusal shows in Error with the server's words. Changed tells the main
 * screen to reload its boards once the admin closes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

public partial class CompanyAdminViewModel : SheetViewModel
{
    private readonly ICompanyService _companies;
    private readonly UserPhotos _photos;
    private readonly IDialogService _dialogs;
    private readonly Guid _me;
    private bool _loading;

    public CompanyAdminViewModel(ICompanyService companies, UserPhotos photos, IDialogService dialogs, Guid me, Guid? companyId)
    {
        _companies = companies;
        _photos = photos;
        _dialogs = dialogs;
        _me = me;
        // Until the company is read, a known id means there is one to show rather than to create.
        _isCreating = companyId is null;
    }

    public override string Title => IsCreating ? T("Criar empresa") : T("Empresa");

    /// <summary>Whether anything changed that the boards depend on (a company created or renamed, boards moved).</summary>
    public bool Changed { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsAdmin), nameof(IsMember))] private CompanyInfo? _company;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Title))] private bool _isCreating;

    public bool IsAdmin => Company?.IsAdmin == true;
    public bool IsMember => Company is { IsAdmin: false };

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string? _error;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))] private string? _message;

    public bool HasError => Error is not null;
    public bool HasMessage => Message is not null;

    [ObservableProperty] private string _newName = string.Empty;
    [ObservableProperty] private bool _bringData = true;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private bool _requireSso;
    [ObservableProperty] private string _newDomain = string.Empty;
    [ObservableProperty] private string _ssoProvider = SsoProviders[0];
    [ObservableProperty] private string _ssoOrganization = string.Empty;
    [ObservableProperty] private string _inviteEmail = string.Empty;

    /// <summary>The sign-in providers whose organisations a company can link.</summary>
    public static IReadOnlyList<string> SsoProviders { get; } = ["google", "microsoft"];

    public ObservableCollection<CompanyDomainItem> Domains { get; } = [];
    public ObservableCollection<SsoOrganizationItem> SsoOrganizations { get; } = [];
    public ObservableCollection<PendingInvitationItem> PendingInvitations { get; } = [];
    public ObservableCollection<CompanyMemberItem> Members { get; } = [];

    /// <summary>Runs one change; a refusal the person can read goes to Error.</summary>
    private async Task<bool> RunAsync(Func<Task> change)
    {
        Error = null;
        Message = null;
        try
        {
            await change();
            return true;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex) || ex is UnauthorizedAccessException)
        {
            Error = ex.Message;
            return false;
        }
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(ReloadAsync);

    private async Task ReloadAsync()
    {
        var company = await _companies.GetMineAsync();
        _loading = true;
        Company = company;
        IsCreating = company is null;
        Name = company?.Name ?? string.Empty;
        RequireSso = company?.RequireSso == true;
        _loading = false;
        Domains.Clear();
        SsoOrganizations.Clear();
        PendingInvitations.Clear();
        Members.Clear();
        if (company is null) return;
        foreach (var domain in company.Domains) Domains.Add(new CompanyDomainItem(domain));
        foreach (var organization in company.SsoOrganizations ?? []) SsoOrganizations.Add(new SsoOrganizationItem(organization));
        foreach (var member in await _companies.GetMembersAsync())
            Members.Add(new CompanyMemberItem(member, _photos.Avatar(member.UserId, member.Name, member.PhotoUpdatedAt), member.UserId == _me));
        if (!company.IsAdmin) return;
        foreach (var invitation in await _companies.GetPendingInvitationsAsync()) PendingInvitations.Add(new PendingInvitationItem(invitation));
    }

    [RelayCommand]
    private async Task CreateAsync()
    {
        if (await RunAsync(async () =>
            {
                await _companies.CreateAsync(NewName, BringData);
                await ReloadAsync();
            }))
        {
            Changed = true;
            NewName = string.Empty;
        }
    }

    [RelayCommand]
    private async Task RenameAsync()
    {
        if (await RunAsync(async () =>
            {
                await _companies.RenameAsync(Name);
                await ReloadAsync();
            }))
        {
            Changed = true;
            Message = T("Nome salvo.");
        }
    }

    partial void OnRequireSsoChanged(bool value)
    {
        if (!_loading) _ = RunAsync(() => _companies.SetRequireSsoAsync(value));
    }

    [RelayCommand]
    private async Task AddDomainAsync()
    {
        if (await RunAsync(async () =>
            {
                await _companies.AddDomainAsync(NewDomain.Trim());
                await ReloadAsync();
            }))
            NewDomain = string.Empty;
    }

    [RelayCommand]
    private Task VerifyDomainAsync(CompanyDomainItem item) => RunAsync(async () =>
    {
        await _companies.VerifyDomainAsync(item.Domain.Domain);
        await ReloadAsync();
    });

    [RelayCommand]
    private Task RemoveDomainAsync(CompanyDomainItem item) => RunAsync(async () =>
    {
        await _companies.RemoveDomainAsync(item.Domain.Domain);
        await ReloadAsync();
    });

    [RelayCommand]
    private async Task LinkSsoAsync()
    {
        if (await RunAsync(async () =>
            {
                await _companies.LinkSsoOrganizationAsync(SsoProvider, SsoOrganization.Trim());
                await ReloadAsync();
            }))
            SsoOrganization = string.Empty;
    }

    [RelayCommand]
    private Task UnlinkSsoAsync(SsoOrganizationItem item) => RunAsync(async () =>
    {
        await _companies.UnlinkSsoOrganizationAsync(item.Organization.Provider, item.Organization.Organization);
        await ReloadAsync();
    });

    [RelayCommand]
    private async Task InviteAsync()
    {
        var email = InviteEmail.Trim();
        var result = InvitationResult.Invited;
        if (!await RunAsync(async () =>
            {
                result = await _companies.InviteAsync(email);
                await ReloadAsync();
            }))
            return;
        InviteEmail = string.Empty;
        Message = result == InvitationResult.EmailSent
            ? T("Mandamos um convite para {0} criar a conta.", email)
            : T("{0} recebeu o convite no Raltalix.", email);
    }

    [RelayCommand]
    private Task CancelInvitationAsync(PendingInvitationItem item) => RunAsync(async () =>
    {
        await _companies.CancelInvitationAsync(item.Invitation.Email);
        PendingInvitations.Remove(item);
    });

    /// <summary>Makes a member an admin, or an admin a member.</summary>
    [RelayCommand]
    private Task ToggleRoleAsync(CompanyMemberItem item) => RunAsync(async () =>
    {
        await _companies.SetRoleAsync(item.Member.UserId, item.Member.Role == UserRole.Admin ? UserRole.Member : UserRole.Admin);
        await ReloadAsync();
    });

    /// <summary>Deactivates a member (who is signed out everywhere, after a confirmation), or reactivates one.</summary>
    [RelayCommand]
    private async Task ToggleActiveAsync(CompanyMemberItem item)
    {
        var member = item.Member;
        if (!member.IsDeactivated && !await _dialogs.ConfirmAsync(
                T("Desativar {0}? A pessoa sai de todos os aparelhos e não entra mais até ser reativada.", member.Name), T("Desativar"), true))
            return;
        await RunAsync(async () =>
        {
            await _companies.SetActiveAsync(member.UserId, member.IsDeactivated);
            await ReloadAsync();
        });
    }

    /// <summary>Hands every board of a member to another member, chosen in a dialog.</summary>
    [RelayCommand]
    private async Task TransferBoardsAsync(CompanyMemberItem item)
    {
        var others = Members.Where(m => m.Member.UserId != item.Member.UserId).ToList();
        if (others.Count == 0) return;
        var choice = await _dialogs.ChooseAsync(
            T("Transferir quadros"),
            T("Quem fica com os quadros de {0}?", item.Member.Name),
            others.Select(m => m.Member.Name).ToList(),
            T("Transferir"));
        if (choice is not { } index) return;
        if (await RunAsync(async () =>
            {
                await _companies.TransferBoardsAsync(item.Member.UserId, others[index].Member.UserId);
                await ReloadAsync();
            }))
        {
            Changed = true;
            Message = T("Os quadros de {0} agora são de {1}.", item.Member.Name, others[index].Member.Name);
        }
    }
}
