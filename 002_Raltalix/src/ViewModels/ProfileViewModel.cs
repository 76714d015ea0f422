/*
 * The profile menu: the signed-in person's account, plan and team, preferences, notification
 * preferences, connections (API tokens, connected apps, the calendar feed), feedback and the
 * version, one section each. The main screen shows it as the settings page (or as a sheet when
 * compact) and listens for what it cannot do itself: managing the company, the archive, the ops
 * panel, signing out, and what follows a new password or a deleted account. LoadCommand reads
 * everything the sections show; every change goes to the server first and then to the screen, and
 * a refusal is shown in Error with the server's words. ProfileChanged and CompanyChanged tell the
 * main screen, once the menu closes, what it has to reload.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Localization;
using Raltalix.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

public partial class ProfileViewModel : SheetViewModel
{
    private readonly AuthSession _auth;
    private readonly ICompanyService _companies;
    private readonly HttpAccount _api;
    private readonly ManageTeamsUi _ui;

    public ProfileViewModel(AuthSession auth, ICompanyService companies, HttpAccount api, ManageTeamsUi ui)
    {
        _auth = auth;
        _companies = companies;
        _api = api;
        _ui = ui;
        // The language picked here is also the one the server writes to this person in; the
        // subscription ends with the menu.
        AppLanguage.Changed += OnLanguageChanged;
        _ = Closed.ContinueWith(_ => AppLanguage.Changed -= OnLanguageChanged, TaskScheduler.Default);
    }

    public override string Title => T("Configurações");

    public event EventHandler? ManageCompanyRequested;
    public event EventHandler? ArchiveRequested;
    public event EventHandler? OpsRequested;
    public event EventHandler? SignOutRequested;
    public event EventHandler? PasswordChanged;
    public event EventHandler? AccountDeleted;

    /// <summary>The section shown; the settings page chooses it from its side bar.</summary>
    [ObservableProperty] private SettingsSection _section;

    /// <summary>Whether the server offers this person the ops panel.</summary>
    public bool IsOperator { get; set; }

    /// <summary>Builds the company admin shown inside the menu; without it the menu asks the main screen.</summary>
    public Func<CompanyAdminViewModel>? CreateTeamAdmin { get; set; }

    /// <summary>Builds the ops panel shown inside the menu; without it the menu asks the main screen.</summary>
    public Func<OpsViewModel>? CreateOps { get; set; }

    /// <summary>The company admin, once opened.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanManageCompany))] private CompanyAdminViewModel? _teamAdmin;

    /// <summary>The ops panel, once the Operations section was chosen.</summary>
    [ObservableProperty] private OpsViewModel? _ops;

    /// <summary>Whether the name, the photo or the e-mail changed.</summary>
    public bool ProfileChanged { get; private set; }

    /// <summary>Whether this person joined a company here (an invitation accepted).</summary>
    public bool CompanyChanged { get; private set; }

    /// <summary>Why the last change was refused; null when it was not.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string? _error;

    /// <summary>What the last change did, when there is something to say.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))] private string? _message;

    public bool HasError => Error is not null;
    public bool HasMessage => Message is not null;

    /// <summary>Opens a link in the browser; the view gives it.</summary>
    public Func<Uri, Task>? OpenUrl { get; set; }

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
        {
            var profile = await _api.GetProfileAsync();
            DisplayName = NameDraft = profile.Name;
            Email = profile.Email;
            AvatarImage = profile.PhotoUpdatedAt is null ? null : ToBitmap(await _api.GetPhotoAsync());
            Plan = await _api.GetPlanAsync();
            Billing = await _api.GetBillingAsync();
            Usage = await _api.GetAssistantUsageAsync();
            await LoadCompanyAsync();
            Preferences.Clear();
            foreach (var preference in await _ui.Notifications.GetPreferencesAsync())
                Preferences.Add(new NotificationPreferenceItem(preference));
            await LoadTokensAsync();
            await LoadConnectedAppsAsync();
            HasCalendarFeed = await _api.HasCalendarFeedAsync();
        });
    }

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

    // ───────────────────────────────────────────────────────────── Account ──────────

    [ObservableProperty] private string _displayName = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Subtitle))] private string _email = string.Empty;

    /// <summary>The line under the name on the profile card.</summary>
    public string Subtitle => Email;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAvatar))] private Bitmap? _avatarImage;

    public bool HasAvatar => AvatarImage is not null;

    [ObservableProperty] private string _nameDraft = string.Empty;
    [ObservableProperty] private string _newEmail = string.Empty;
    [ObservableProperty] private string _emailPassword = string.Empty;
    [ObservableProperty] private string _currentPassword = string.Empty;
    [ObservableProperty] private string _newPassword = string.Empty;
    [ObservableProperty] private string _deleteEmail = string.Empty;
    [ObservableProperty] private string _deletePassword = string.Empty;

    private static Bitmap? ToBitmap(byte[]? bytes) => bytes is null ? null : new Bitmap(new MemoryStream(bytes));

    [RelayCommand]
    private async Task SaveNameAsync()
    {
        if (await RunAsync(() => _api.UpdateNameAsync(NameDraft)))
        {
            DisplayName = NameDraft = NameDraft.Trim();
            ProfileChanged = true;
            Message = T("Nome salvo.");
        }
    }

    /// <summary>Sends a new photo (the view reads the file the person picked).</summary>
    public async Task SetPhotoAsync(byte[] image, string contentType)
    {
        if (await RunAsync(() => _api.SetPhotoAsync(image, contentType)))
        {
            AvatarImage = ToBitmap(image);
            ProfileChanged = true;
        }
    }

    [RelayCommand]
    private async Task RemovePhotoAsync()
    {
        if (await RunAsync(_api.DeletePhotoAsync))
        {
            AvatarImage = null;
            ProfileChanged = true;
        }
    }

    [RelayCommand]
    private async Task ChangeEmailAsync()
    {
        var requested = NewEmail.Trim();
        if (!await RunAsync(async () =>
            {
                await _api.RequestEmailChangeAsync(requested, EmailPassword);
                Email = (await _api.GetProfileAsync()).Email;
            }))
            return;
        NewEmail = EmailPassword = string.Empty;
        ProfileChanged = true;
        // A server that mails a confirmation first keeps the old address until it is confirmed.
        Message = string.Equals(Email, requested, StringComparison.OrdinalIgnoreCase)
            ? T("Seu e-mail agora é {0}.", Email)
            : T("Enviamos um link de confirmação para {0}.", requested);
    }

    /// <summary>
    /// Changes the password, then signs in again with the new one, so the stored session is one
    /// the new password gave.
    /// </summary>
    [RelayCommand]
    private async Task ChangePasswordAsync()
    {
        if (!await RunAsync(async () =>
            {
                await _api.ChangePasswordAsync(CurrentPassword, NewPassword);
                await _auth.SignInAsync(Email, NewPassword);
            }))
            return;
        CurrentPassword = NewPassword = string.Empty;
        Message = T("Senha alterada.");
        PasswordChanged?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Logout() => SignOutRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Deletes the account for good, after the two-step confirmation.</summary>
    [RelayCommand]
    private async Task DeleteAccountAsync()
    {
        if (!await _ui.Dialogs.ConfirmDeleteAsync(
                T("Apagar a sua conta? Os quadros que são seus somem com tudo o que têm."), T("Apagar conta")))
            return;
        if (await RunAsync(() => _api.DeleteAccountAsync(DeletePassword, DeleteEmail.Trim())))
        {
            AccountDeleted?.Invoke(this, EventArgs.Empty);
            Close();
        }
    }

    // ────────────────────────────────────────────────────── Plan and team ──────────

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PlanName), nameof(PlanDetails), nameof(CanSubscribe))]
    [NotifyCanExecuteChangedFor(nameof(SubscribeCommand))]
    private PlanStatus? _plan;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BillingText), nameof(CanSubscribe))]
    [NotifyCanExecuteChangedFor(nameof(SubscribeCommand))]
    private BillingStatus? _billing;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PlanDetails))] private AssistantUsage? _usage;

    public string PlanName => Plan switch
    {
        null => string.Empty,
        { Kind: PlanKind.Complimentary } => T("Plano cortesia"),
        { Unlocked: true, PaidUntil: { } until } => T("Plano pago, até {0}", LongDate(DateOnly.FromDateTime(until.ToLocalTime()))),
        { Unlocked: true } => T("Plano pago"),
        _ => T("Plano grátis"),
    };

    /// <summary>What the plan allows and how much of it is in use, one line each.</summary>
    public IReadOnlyList<string> PlanDetails
    {
        get
        {
            if (Plan is not { } plan) return [];
            var lines = new List<string>
            {
                plan.BoardsAllowed is { } boards ? T("Até {0} quadros", boards) : T("Quadros sem limite"),
                plan.StorageLimit is { } limit
                    ? T("Anexos: {0} de {1} usados", PlanService.FormatSize(plan.StorageUsed), PlanService.FormatSize(limit))
                    : T("Anexos: {0} usados", PlanService.FormatSize(plan.StorageUsed)),
            };
            if (plan.AttachmentSizeLimitBytes is { } size)
                lines.Add(T("Cada anexo com até {0}", PlanService.FormatSize(size)));
            lines.Add(plan.AutomationsEnabled ? T("Automações e integrações incluídas") : T("Automações, integrações, API e calendário só no plano pago"));
            if (Usage is { } usage)
                lines.Add(usage.Limit is { } most
                    ? T("Assistente de IA: {0} de {1} ações este mês", usage.Used, most)
                    : T("Assistente de IA: {0} ações este mês", usage.Used));
            return lines;
        }
    }

    /// <summary>Subscribing needs the server to offer it; a store purchase needs a store, which the desktop has none of.</summary>
    public bool CanSubscribe => Billing is { Enabled: true, CanSubscribe: true } && Plan is not { Unlocked: true };

    public string BillingText => Billing is { Enabled: true } ? string.Empty : T("A assinatura não está disponível neste servidor.");

    [RelayCommand(CanExecute = nameof(CanSubscribe))]
    private async Task SubscribeAsync()
    {
        Uri? page = null;
        if (await RunAsync(async () => page = await _api.CheckoutAsync(new CheckoutRequest(PaidPlan.Pessoal, BillingInterval.Monthly)))
            && page is not null && OpenUrl is { } open)
            await open(page);
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CompanyText), nameof(CanManageCompany), nameof(ManageCompanyText))]
    private CompanyInfo? _company;

    public string CompanyText => Company switch
    {
        null => T("Você não faz parte de uma empresa. Crie uma para reunir a equipe, ou aceite um convite."),
        { IsAdmin: true } => T("Você administra a empresa {0}.", Company.Name),
        _ => T("Você faz parte da empresa {0}.", Company.Name),
    };

    /// <summary>Creating a company is open to anyone outside one; managing it, to its admins (until the admin is open).</summary>
    public bool CanManageCompany => TeamAdmin is null && Company is null or { IsAdmin: true };

    public string ManageCompanyText => Company is null ? T("Criar empresa") : T("Gerenciar empresa");

    /// <summary>Company invitations sent to this person.</summary>
    public ObservableCollection<CompanyInvitation> Invitations { get; } = [];

    private async Task LoadCompanyAsync()
    {
        Company = await _companies.GetMineAsync();
        Invitations.Clear();
        foreach (var invitation in await _companies.GetInvitationsAsync()) Invitations.Add(invitation);
    }

    [RelayCommand]
    private async Task ManageCompanyAsync()
    {
        if (CreateTeamAdmin is not { } create)
        {
            ManageCompanyRequested?.Invoke(this, EventArgs.Empty);
            return;
        }
        var admin = create();
        // A company created or renamed there is the one this section tells of.
        admin.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CompanyAdminViewModel.Company)) Company = admin.Company;
        };
        TeamAdmin = admin;
        await admin.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>Accepts, bringing one's boards along or not; the person then works in that company.</summary>
    [RelayCommand]
    private async Task AcceptInvitationAsync(CompanyInvitation invitation)
    {
        var choice = await _ui.Dialogs.ChooseAsync(
            T("Entrar na empresa {0}", invitation.CompanyName),
            T("Seus quadros vão junto para a empresa, ou ficam para trás?"),
            [T("Levar meus quadros"), T("Entrar sem os quadros")],
            T("Entrar"));
        if (choice is not { } index) return;
        if (await RunAsync(async () =>
            {
                await _companies.AcceptInvitationAsync(invitation.Id, index == 0);
                await LoadCompanyAsync();
            }))
        {
            CompanyChanged = true;
            Message = T("Você entrou na empresa {0}.", invitation.CompanyName);
        }
    }

    [RelayCommand]
    private async Task DeclineInvitationAsync(CompanyInvitation invitation)
    {
        if (await RunAsync(() => _companies.DeclineInvitationAsync(invitation.Id)))
            Invitations.Remove(invitation);
    }

    [RelayCommand]
    private void OpenArchive() => ArchiveRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>The Operations section shows the ops panel: here when it can be built, otherwise where the main screen opens it.</summary>
    partial void OnSectionChanged(SettingsSection value)
    {
        // What was said about one section does not follow into the next.
        Error = null;
        Message = null;
        if (value != SettingsSection.Operations || Ops is not null) return;
        if (CreateOps is { } create)
        {
            Ops = create();
            Ops.LoadCommand.Execute(null);
        }
        else
        {
            OpsRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    // ──────────────────────────────────────────────────────── Preferences ──────────

    public IReadOnlyList<LanguageChoice> Languages { get; } = AppLanguage.Choices;

    /// <summary>The interface language: saved on this computer, and sent to the server once applied.</summary>
    public LanguageChoice SelectedLanguage
    {
        get => AppLanguage.Selected;
        set => AppLanguage.Choose(value, () => OnPropertyChanged(nameof(SelectedLanguage)));
    }

    private void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(SelectedLanguage));
        _ = RunAsync(() => _api.SetLanguageAsync(Current));
    }

    // ─────────────────────────────────────────────────────── Notifications ──────────

    /// <summary>Each kind of notification, with whether it reaches the app and the e-mail.</summary>
    public ObservableCollection<NotificationPreferenceItem> Preferences { get; } = [];

    [RelayCommand]
    private async Task SavePreferencesAsync()
    {
        if (await RunAsync(() => _ui.Notifications.SavePreferencesAsync(Preferences.Select(p => p.ToPreference()).ToList())))
            Message = T("Preferências salvas.");
    }

    // ───────────────────────────────────────── API tokens, apps and calendar ──────────

    public ObservableCollection<ApiTokenItem> ApiTokens { get; } = [];

    /// <summary>The name typed for a new token.</summary>
    [ObservableProperty] private string _newTokenName = string.Empty;

    /// <summary>Whether the new token may also write; otherwise it only reads.</summary>
    [ObservableProperty] private bool _newTokenCanWrite;

    /// <summary>The token just created, shown this once; the server never shows it again.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCreatedToken))] private string? _createdToken;

    public bool HasCreatedToken => CreatedToken is not null;

    private async Task LoadTokensAsync()
    {
        ApiTokens.Clear();
        foreach (var token in await _api.GetApiTokensAsync()) ApiTokens.Add(new ApiTokenItem(token, RevokeTokenAsync));
    }

    [RelayCommand]
    private async Task CreateTokenAsync()
    {
        CreatedApiToken? created = null;
        if (!await RunAsync(async () =>
            {
                created = await _api.CreateApiTokenAsync(new CreateApiTokenRequest(
                    NewTokenName.Trim(), NewTokenCanWrite ? ApiTokenAccess.Write : ApiTokenAccess.Read, null));
                await LoadTokensAsync();
            }))
            return;
        CreatedToken = created!.Token;
        NewTokenName = string.Empty;
    }

    private async Task RevokeTokenAsync(ApiTokenItem token)
    {
        if (!await _ui.Dialogs.ConfirmAsync(
                T("Revogar o token \"{0}\"? O que usa esse token para de funcionar na hora.", token.Name), T("Revogar"), true))
            return;
        if (await RunAsync(() => _api.DeleteApiTokenAsync(token.Id)))
            ApiTokens.Remove(token);
    }

    public ObservableCollection<ConnectedAppItem> ConnectedApps { get; } = [];

    /// <summary>What an assistant connects to (the MCP address).</summary>
    public string McpUrl => _api.McpUrl?.AbsoluteUri ?? string.Empty;

    private async Task LoadConnectedAppsAsync()
    {
        ConnectedApps.Clear();
        foreach (var app in await _api.GetConnectedAppsAsync()) ConnectedApps.Add(new ConnectedAppItem(app, DisconnectAppAsync));
    }

    private async Task DisconnectAppAsync(ConnectedAppItem app)
    {
        if (!await _ui.Dialogs.ConfirmAsync(
                T("Desconectar {0}? Ele perde o acesso à sua conta.", app.Name), T("Desconectar"), true))
            return;
        if (await RunAsync(() => _api.DisconnectAppAsync(app.Id)))
            ConnectedApps.Remove(app);
    }

    [ObservableProperty] private bool _hasCalendarFeed;

    /// <summary>The feed's link, shown once when it is created; the server keeps only its hash.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasCalendarFeedUrl))] private string? _calendarFeedUrl;

    public bool HasCalendarFeedUrl => CalendarFeedUrl is not null;

    [RelayCommand]
    private async Task CreateCalendarFeedAsync()
    {
        string? url = null;
        if (await RunAsync(async () => url = await _api.CreateCalendarFeedAsync()))
        {
            CalendarFeedUrl = url;
            HasCalendarFeed = true;
        }
    }

    [RelayCommand]
    private async Task DeleteCalendarFeedAsync()
    {
        if (await RunAsync(_api.DeleteCalendarFeedAsync))
        {
            CalendarFeedUrl = null;
            HasCalendarFeed = false;
        }
    }

    // ──────────────────────────────────────────────────────────── Feedback ──────────

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSuggestionSelected), nameof(IsProblemSelected), nameof(IsOtherSelected))]
    private FeedbackKind _feedbackKind;

    public bool IsSuggestionSelected
    {
        get => FeedbackKind == FeedbackKind.Idea;
        set { if (value) FeedbackKind = FeedbackKind.Idea; }
    }

    public bool IsProblemSelected
    {
        get => FeedbackKind == FeedbackKind.Problem;
        set { if (value) FeedbackKind = FeedbackKind.Problem; }
    }

    public bool IsOtherSelected
    {
        get => FeedbackKind == FeedbackKind.Other;
        set { if (value) FeedbackKind = FeedbackKind.Other; }
    }

    [ObservableProperty] private string _feedbackText = string.Empty;

    public int FeedbackMaxLength => FeedbackRequest.MaxLength;

    /// <summary>Why the feedback was not sent; null while there is nothing to say.</summary>
    [ObservableProperty] private string? _feedbackError;

    [RelayCommand]
    private async Task SendFeedbackAsync()
    {
        FeedbackError = null;
        Error = null;
        if (string.IsNullOrWhiteSpace(FeedbackText))
        {
            FeedbackError = T("Escreva a sua mensagem.");
            return;
        }
        try
        {
            await _api.SendFeedbackAsync(new FeedbackRequest(FeedbackKind, FeedbackText.Trim(), Version, Environment.OSVersion.ToString()));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            FeedbackError = ex.Message;
            return;
        }
        FeedbackText = string.Empty;
        Message = T("Obrigado! A mensagem foi enviada.");
    }

    // ─────────────────────────────────────────────────────────────── About ──────────

    /// <summary>The app's version, as built.</summary>
    public static string Version { get; } = typeof(ProfileViewModel).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";

    public static string VersionText => T("Versão {0}", Version);

    public static string CopyrightText => T("© {0} Raltalix", DateTime.Now.Year);
}
