/*
 * Tests the settings page and the sheets it opens against a StandIn server. Session does the
 * shared setup: it registers and signs in the first account and builds a MainViewModel whose sheet
 * callback runs queued steps. It then loads the view model, opens the profile page and waits for
 * the page to load, and DisposeAsync undoes this in reverse. Each test sets properties or runs
 * commands, then checks both the view model and the server. It reads the server through the
 * connection's services, or through the server's Store while holding Store.Gate. Eventually covers
 * work that commands start without awaiting, and two tests show real windows to check visible
 * sections and button wiring.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Localization;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix.Tests.App;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters because AppTestPlatform, the
/// client settings and the language are shared across tests.
/// </summary>
[Collection(nameof(AppTestPlatform))]
public class SettingsTests
{
    public SettingsTests() => AppTestPlatform.Reset();

    /// <summary>
    /// The stand-in with Ana (its first account, so its operator) signed in, her main screen loaded
    /// and her settings page open and loaded. Sheets run the next step of <see cref="Sheets"/>, if
    /// any, then wait to be closed.
    /// </summary>
    private sealed class Session : IAsyncDisposable
    {
        public required StandIn Server { get; init; }
        public required ServerConnection C { get; init; }
        public required MainViewModel Main { get; init; }
        /// <summary>
        /// This holds the task of OpenProfileAsync, which stays pending while the settings page is
        /// open. The deletion test awaits it, and DisposeAsync cancels the page first and then
        /// awaits it.
        /// </summary>
        public required Task Opening { get; init; }
        /// <summary>
        /// One step is taken per opened sheet, in order. A sheet with no step left only waits to be
        /// closed, so a test that opens a sheet must queue a step that closes it or the open
        /// command never returns.
        /// </summary>
        public Queue<Func<SheetViewModel, Task>> Sheets { get; init; } = [];
        public ProfileViewModel Profile => (ProfileViewModel)Main.SettingsPage!;
        /// <summary>
        /// This resolves the server's in-process Store so tests can seed or read data directly, and
        /// every use in this file holds Store.Gate.
        /// </summary>
        public Store Store => Server.App.Services.GetRequiredService<Store>();

        public static async Task<Session> StartAsync()
        {
            var server = StandIn.Start();
            await AppTestPlatform.RegisterAsync(server);
            var c = await SignInAsync(server, "ana@example.com");
            var sheets = new Queue<Func<SheetViewModel, Task>>();
            // The callback captures the same queue the Session exposes, so steps a test enqueues
            // after StartAsync still run for later sheets.
            var main = new MainViewModel(c, new Yes(), async sheet =>
            {
                if (sheets.TryDequeue(out var step)) await step(sheet);
                await sheet.Closed;
            });
            await main.LoadAsync();
            // This is not awaited because it only completes when the page closes.
            var opening = main.OpenProfileAsync(null);
            // Waits for the load the page started, so every test begins with the profile filled
            // in.
            await ((ProfileViewModel)main.SettingsPage!).LoadCommand.ExecutionTask!;
            return new Session { Server = server, C = c, Main = main, Opening = opening, Sheets = sheets };
        }

        public async ValueTask DisposeAsync()
        {
            // Cancel runs before the await, so awaiting Opening does not wait on a page that
            // nobody closes. The connection and server are disposed only after that.
            if (Main.SettingsPage is { } page)
            {
                page.CancelCommand.Execute(null);
                await Opening;
            }
            C.Dispose();
            await Server.DisposeAsync();
        }
    }

    /// <summary>
    /// Each call opens its own connection, which the caller disposes. A refused sign-in throws, and
    /// the deletion test relies on that.
    /// </summary>
    private static async Task<ServerConnection> SignInAsync(StandIn server, string email, string password = "segredo123")
    {
        var c = ServerConnection.Create(server.Address);
        await c.Session.SignInAsync(email, password);
        return c;
    }

    /// <summary>Waits for a change a command sets going without awaiting it.</summary>
    private static async Task Eventually(Func<Task<bool>> done)
    {
        // This polls at most 100 times, 50 ms apart, which is about five seconds. A final check
        // then fails the test if the change never arrived.
        for (var i = 0; i < 100 && !await done(); i++) await Task.Delay(50);
        Assert.True(await done());
    }

    [AvaloniaFact]
    public async Task Account_NamePhotoEmailAndPasswordChange()
    {
        await using var s = await Session.StartAsync();
        var (profile, account) = (s.Profile, s.C.Account);
        Assert.Equal(("Ana", "ana@example.com"), (profile.DisplayName, profile.Email));

        profile.NameDraft = "Ana Souza";
        await profile.SaveNameCommand.ExecuteAsync(null);
        // The photo goes up as raw bytes with a content type, and GetPhotoAsync must return
        // exactly those bytes.
        await profile.SetPhotoAsync([1, 2, 3], "image/png");
        Assert.True(profile.HasAvatar);
        Assert.Equal(new byte[] { 1, 2, 3 }, await account.GetPhotoAsync());
        await profile.RemovePhotoCommand.ExecuteAsync(null);
        (profile.NewEmail, profile.EmailPassword) = ("ana.souza@example.com", "segredo123");
        await profile.ChangeEmailCommand.ExecuteAsync(null);
        (profile.CurrentPassword, profile.NewPassword) = ("segredo123", "novasenha1");
        await profile.ChangePasswordCommand.ExecuteAsync(null);

        var stored = await account.GetProfileAsync();
        // Removing the photo clears PhotoUpdatedAt on the server and HasAvatar on the page.
        Assert.Equal(("Ana Souza", "ana.souza@example.com", (DateTime?)null), (stored.Name, stored.Email, stored.PhotoUpdatedAt));
        Assert.Equal(("Ana Souza", "ana.souza@example.com", false), (profile.DisplayName, profile.Email, profile.HasAvatar));
        Assert.True(profile.ProfileChanged);
        Assert.True(s.Main.PasswordChanged);
        Assert.Null(profile.Error);
        // Signing in with the new email and password proves both changes reached the server. The
        // using disposes that extra connection.
        using var again = await SignInAsync(s.Server, "ana.souza@example.com", "novasenha1");
    }

    [Fact]
    public async Task PasswordChange_WithAWrongCurrentPassword_IsRefused()
    {
        await using var s = await Session.StartAsync();
        (s.Profile.CurrentPassword, s.Profile.NewPassword) = ("errada123", "novasenha1");

        await s.Profile.ChangePasswordCommand.ExecuteAsync(null);

        // The refusal lands in Error, the main view model keeps PasswordChanged false, and the old
        // password still signs in.
        Assert.Equal("A senha atual está incorreta.", s.Profile.Error);
        Assert.False(s.Main.PasswordChanged);
        using var again = await SignInAsync(s.Server, "ana@example.com");
    }

    [Fact]
    public async Task Account_SignOutAsks_AndDeletingTheAccountNeedsItsEmailAndPassword()
    {
        await using var s = await Session.StartAsync();
        var signOut = false;
        s.Main.SignOutRequested += (_, _) => signOut = true;
        // Logout only raises SignOutRequested on the main view model, and the rest of the test
        // still runs on the same session.
        s.Profile.LogoutCommand.Execute(null);
        Assert.True(signOut);

        (s.Profile.DeleteEmail, s.Profile.DeletePassword) = ("outra@example.com", "segredo123");
        // The email typed to confirm the deletion must be the account's own, and a different one
        // is refused with an error before anything is deleted.
        await s.Profile.DeleteAccountCommand.ExecuteAsync(null);
        Assert.Equal("O e-mail não é o desta conta.", s.Profile.Error);
        s.Profile.DeleteEmail = "ana@example.com";
        await s.Profile.DeleteAccountCommand.ExecuteAsync(null);

        Assert.True(s.Main.AccountDeleted);
        // After the deletion the page finishes, so Opening completes.
        await s.Opening;
        // Signing in again must throw DomainException once the account is gone.
        await Assert.ThrowsAsync<DomainException>(() => SignInAsync(s.Server, "ana@example.com"));
    }

    [Fact]
    public async Task Plan_ShowsTheServersFreePlan_AndNothingCanBeBought()
    {
        await using var s = await Session.StartAsync();

        // The server offers no billing, so the page shows the free plan with its board limit and
        // assistant quota, and SubscribeCommand cannot execute.
        Assert.Equal("Plano grátis", s.Profile.PlanName);
        Assert.Contains("Até 3 quadros", s.Profile.PlanDetails);
        Assert.Contains("Assistente de IA: 0 de 20 ações este mês", s.Profile.PlanDetails);
        Assert.Equal("A assinatura não está disponível neste servidor.", s.Profile.BillingText);
        Assert.False(s.Profile.CanSubscribe);
        Assert.False(s.Profile.SubscribeCommand.CanExecute(null));
    }

    [Fact]
    public async Task Preferences_TheLanguageIsSavedHereAndOnTheServer()
    {
        await using var s = await Session.StartAsync();
        // AppLanguage.Dialogs is static, so it is swapped for Yes during the test. The finally
        // restores it and resets L.DefaultLanguage so later tests see the default language again.
        var dialogs = AppLanguage.Dialogs;
        AppLanguage.Dialogs = new Yes();
        try
        {
            // The selection is saved to ClientSettings at once, but it is sent to the server
            // without being awaited, hence Eventually for the server side.
            s.Profile.SelectedLanguage = s.Profile.Languages.Single(l => l.Code == "es");

            Assert.Equal("es", ClientSettings.Load().Language);
            await Eventually(async () => (await s.C.Account.GetProfileAsync()).Language == "es");
        }
        finally
        {
            AppLanguage.Dialogs = dialogs;
            L.DefaultLanguage = "pt";
        }
    }

    [Fact]
    public async Task Notifications_ListMoreOpenReadAllClear_AndPreferences()
    {
        await using var s = await Session.StartAsync();
        await AppTestPlatform.RegisterAsync(s.Server, "bruno@example.com");
        using var bruno = await SignInAsync(s.Server, "bruno@example.com");
        var me = (await s.C.Account.GetMeAsync()).Id;
        var board = (await bruno.BoardQueries.GetBoardsAsync())[0];
        var column = (await bruno.BoardQueries.GetColumnsAsync(TaskScope.Board(board.Id)))[0];
        await bruno.People.ShareBoardAsync(board.Id, me, SharePermission.Edit);
        // Sharing the board plus each of the 51 tasks gives 52 unread notifications, enough that
        // the first page does not hold them all and HasMore starts true.
        for (var i = 1; i <= 51; i++)
        {
            var task = await bruno.Tasks.CreateAsync(new NewTask($"Tarefa {i}", board.Id, column.Id));
            await bruno.People.ShareTaskAsync(task.Id, me, SharePermission.Edit);
        }
        await s.Main.LoadAsync();
        Assert.Equal(52, s.Main.UnreadCount);

        NotificationsViewModel? sheet = null;
        // This step runs when the notifications sheet opens. It loads the rest of the list, then
        // opens Items[0], the newest one, about the last task. That navigates to the task, marks
        // the notification read and closes the sheet, so the command returns.
        s.Sheets.Enqueue(async next =>
        {
            sheet = (NotificationsViewModel)next;
            Assert.True(sheet.HasMore);
            await sheet.LoadMoreCommand.ExecuteAsync(null);
            Assert.Equal((52, false), (sheet.Items.Count, sheet.HasMore));
            await sheet.OpenCommand.ExecuteAsync(sheet.Items[0]);
        });
        await s.Main.OpenNotificationsCommand.ExecuteAsync(null);
        Assert.Equal("Tarefa 51", s.Main.CurrentTask!.Title);
        Assert.Equal(board.Id, s.Main.SelectedBoard!.BoardId);
        Assert.Equal(51, s.Main.UnreadCount);

        // For the second opening, the step marks everything read, clears the list and then
        // cancels, so the sheet closes explicitly.
        s.Sheets.Enqueue(async next =>
        {
            var list = (NotificationsViewModel)next;
            await list.MarkAllReadCommand.ExecuteAsync(null);
            Assert.All(list.Items, item => Assert.False(item.IsUnread));
            await list.ClearAllCommand.ExecuteAsync(null);
            Assert.True(list.IsEmpty);
            list.CancelCommand.Execute(null);
        });
        await s.Main.OpenNotificationsCommand.ExecuteAsync(null);
        Assert.Equal(0, s.Main.UnreadCount);
        Assert.Empty(await s.C.Notifications.GetAsync());

        // Preference rows are edited in place and reach the server only through
        // SavePreferencesCommand.
        s.Profile.Preferences.Single(p => p.Type == NotificationType.Commented).Email = false;
        await s.Profile.SavePreferencesCommand.ExecuteAsync(null);
        Assert.False((await s.C.Notifications.GetPreferencesAsync()).Single(p => p.Type == NotificationType.Commented).Email);
    }

    [Fact]
    public async Task Connections_TokensCalendarFeedAndConnectedApps()
    {
        await using var s = await Session.StartAsync();
        var profile = s.Profile;
        profile.NewTokenName = "CLI";
        await profile.CreateTokenCommand.ExecuteAsync(null);
        // Without a paid plan, token creation is refused with an error.
        Assert.Equal("A API faz parte da assinatura.", profile.Error);

        var me = await s.C.Account.GetMeAsync();
        // The paid plan and a connected app are seeded straight into the Store under its lock, and
        // LoadCommand then reloads the page to pick them up.
        lock (s.Store.Gate)
        {
            s.Store.Plans[me.TenantId] = new TenantPlan(PlanKind.Paid, DateTime.UtcNow.AddDays(30));
            s.Store.Connect(me.Id, "Claude", DateTime.UtcNow);
        }
        await profile.LoadCommand.ExecuteAsync(null);
        profile.NewTokenCanWrite = true;
        await profile.CreateTokenCommand.ExecuteAsync(null);
        var token = Assert.Single(profile.ApiTokens);
        // Details shows the token's prefix before the ellipsis, and the full token is shown once
        // in CreatedToken, so it must start with that prefix.
        Assert.StartsWith(token.Details.Split('…')[0], profile.CreatedToken);
        // Setting NewTokenCanWrite makes the token read-write, which the end of Details reports.
        Assert.EndsWith("Leitura e escrita", token.Details);
        await token.RevokeCommand.ExecuteAsync(null);
        Assert.Empty(profile.ApiTokens);
        Assert.Empty(await s.C.Account.GetApiTokensAsync());

        // The calendar feed round trip: creating it gives an .ics address and turns on the server
        // flag, and deleting it turns off both the page flag and the server flag.
        await profile.CreateCalendarFeedCommand.ExecuteAsync(null);
        Assert.EndsWith(".ics", profile.CalendarFeedUrl);
        Assert.True(await s.C.Account.HasCalendarFeedAsync());
        await profile.DeleteCalendarFeedCommand.ExecuteAsync(null);
        Assert.False(profile.HasCalendarFeed || await s.C.Account.HasCalendarFeedAsync());

        // This is the app seeded in the Store above, and disconnecting it removes it on both
        // sides.
        var app = Assert.Single(profile.ConnectedApps);
        Assert.Equal("Claude", app.Name);
        await app.DisconnectCommand.ExecuteAsync(null);
        Assert.Empty(profile.ConnectedApps);
        Assert.Empty(await s.C.Account.GetConnectedAppsAsync());
    }

    [AvaloniaFact]
    public async Task Assistants_APresetOpensTheAssistantWithItsPrompt_AndTheAddressIsCopied()
    {
        await using var s = await Session.StartAsync();
        var me = await s.C.Account.GetMeAsync();
        lock (s.Store.Gate) s.Store.Connect(me.Id, "Claude", DateTime.UtcNow);
        Uri? opened = null;
        // The step picks the second preset and replaces OpenUrl, so the address is captured
        // instead of launched. The expected address escapes LatePrompt for the board name into the
        // q parameter.
        s.Sheets.Enqueue(async next =>
        {
            var sheet = (AssistantsViewModel)next;
            sheet.UsePresetCommand.Execute(sheet.Presets[1]);
            sheet.OpenUrl = url => Task.FromResult(opened = url);
            await sheet.OpenCommand.ExecuteAsync(null);
        });

        await s.Main.OpenAssistantsCommand.ExecuteAsync(null);

        Assert.Equal(new Uri("https://claude.ai/new?q=" + Uri.EscapeDataString(AssistantsViewModel.LatePrompt("Meu Quadro"))), opened);
        // The assistant that was opened is remembered in the client settings.
        Assert.Equal("Claude", ClientSettings.Load().LastAssistant);

        // A separate view model with no presets and the server's McpUrl is shown in a real window
        // to check the copy button's wiring. Its message is set after the click returns, hence
        // Eventually.
        var setup = new AssistantsViewModel([], null, s.C.Account.McpUrl!.AbsoluteUri);
        var window = new Window { Content = new AssistantsView { DataContext = setup } };
        window.Show();
        var copy = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Copiar endereço");
        copy.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Eventually(() => Task.FromResult(setup.Message == "Endereço copiado."));
    }

    [Fact]
    public async Task Feedback_IsSentWithItsKind()
    {
        await using var s = await Session.StartAsync();
        s.Profile.IsProblemSelected = true;
        // The surrounding spaces must be trimmed before sending. After a successful send, the text
        // is cleared and no error is set.
        s.Profile.FeedbackText = "  O quadro demora para abrir.  ";

        await s.Profile.SendFeedbackCommand.ExecuteAsync(null);

        lock (s.Store.Gate)
            Assert.Equal((FeedbackKind.Problem, "O quadro demora para abrir."),
                (s.Store.Feedback.Single().Feedback.Kind, s.Store.Feedback.Single().Feedback.Message));
        Assert.Equal(("", null), (s.Profile.FeedbackText, s.Profile.FeedbackError));
    }

    [Fact]
    public async Task Feedback_AnEmptyOneIsRefused()
    {
        await using var s = await Session.StartAsync();
        // Text that is only whitespace is refused with a message, and the Store records no
        // feedback.
        s.Profile.FeedbackText = "   ";

        await s.Profile.SendFeedbackCommand.ExecuteAsync(null);

        Assert.Equal("Escreva a sua mensagem.", s.Profile.FeedbackError);
        lock (s.Store.Gate) Assert.Empty(s.Store.Feedback);
    }

    [Fact]
    public async Task CompanyAdmin_CreateSettingsDomainsSsoInvitationsAndMembers()
    {
        await using var s = await Session.StartAsync();
        // A second account is registered up front so that one of the later invitations goes to an
        // existing account.
        await AppTestPlatform.RegisterAsync(s.Server, "bruno@example.com");
        await s.Profile.ManageCompanyCommand.ExecuteAsync(null);
        var admin = s.Profile.TeamAdmin!;
        // The user has no company yet, so the admin page opens in creation mode.
        Assert.True(admin.IsCreating);
        (admin.NewName, admin.BringData) = ("Acme", false);
        await admin.CreateCommand.ExecuteAsync(null);
        Assert.Equal("Acme", s.Profile.Company!.Name);
        // With BringData set to false, none of the creator's boards move into the new company, so
        // the creator's member row counts zero boards.
        Assert.Equal(0, admin.Members.Single().Member.BoardCount);

        admin.Name = "Acme Brasil";
        await admin.RenameCommand.ExecuteAsync(null);
        admin.RequireSso = true;
        // Two domains are added. Domains[0], the first one added, is verified, and Domains[1] is
        // removed.
        foreach (var domain in (string[])["acme.example", "velho.example"])
        {
            admin.NewDomain = domain;
            await admin.AddDomainCommand.ExecuteAsync(null);
        }
        await admin.VerifyDomainCommand.ExecuteAsync(admin.Domains[0]);
        await admin.RemoveDomainCommand.ExecuteAsync(admin.Domains[1]);
        admin.SsoOrganization = "acme.example";
        await admin.LinkSsoCommand.ExecuteAsync(null);
        Assert.Equal("acme.example (google) · Google Workspace", admin.SsoOrganizations.Single().Text);
        await admin.UnlinkSsoCommand.ExecuteAsync(admin.SsoOrganizations[0]);
        // RequireSso was set as a property without a command, and it reaches the server without
        // being awaited, hence Eventually.
        await Eventually(async () => (await s.C.Companies.GetMineAsync())!.RequireSso);
        var company = (await s.C.Companies.GetMineAsync())!;
        Assert.Equal(("Acme Brasil", "acme.example", true), (company.Name, company.Domains.Single().Domain, company.Domains[0].IsVerified));
        Assert.Empty(company.SsoOrganizations!);

        foreach (var email in (string[])["bruno@example.com", "carla@example.com"])
        {
            admin.InviteEmail = email;
            await admin.InviteCommand.ExecuteAsync(null);
        }
        // Of the two addresses invited, only the first has an account, and the last message
        // concerns the address with no account.
        Assert.Equal("Mandamos um convite para carla@example.com criar a conta.", admin.Message);
        await admin.CancelInvitationCommand.ExecuteAsync(admin.PendingInvitations.Single(p => p.Invitation.Email == "carla@example.com"));
        Assert.Equal("bruno@example.com", (await s.C.Companies.GetPendingInvitationsAsync()).Single().Email);

        using var bruno = await SignInAsync(s.Server, "bruno@example.com");
        // The invited account accepts and brings its data, so it joins with its own board.
        await bruno.Companies.AcceptInvitationAsync((await bruno.Companies.GetInvitationsAsync())[0].Id, bringData: true);
        await admin.LoadCommand.ExecuteAsync(null);
        CompanyMemberItem Bruno() => admin.Members.Single(m => !m.IsMe);
        // The steps run in this order: make the member an admin, move their boards to the current
        // user, and then deactivate them. The board count moves from 0 to 1 for the current user
        // and to 0 for the member.
        await admin.ToggleRoleCommand.ExecuteAsync(Bruno());
        Assert.Equal(UserRole.Admin, Bruno().Member.Role);
        await admin.TransferBoardsCommand.ExecuteAsync(Bruno());
        await admin.ToggleActiveCommand.ExecuteAsync(Bruno());
        Assert.Equal((0, true), (Bruno().Member.BoardCount, Bruno().Member.IsDeactivated));
        Assert.Equal(1, admin.Members.Single(m => m.IsMe).Member.BoardCount);
        Assert.True(admin.Changed);
    }

    [Fact]
    public async Task Invitations_OneIsDeclinedAndOneAccepted()
    {
        await using var s = await Session.StartAsync();
        // Each of two new accounts creates its own company and invites the first account.
        foreach (var (email, name) in (ValueTuple<string, string>[])[("bruno@example.com", "Acme"), ("carla@example.com", "Beta")])
        {
            await AppTestPlatform.RegisterAsync(s.Server, email);
            using var owner = await SignInAsync(s.Server, email);
            await owner.Companies.CreateAsync(name, bringData: true);
            await owner.Companies.InviteAsync("ana@example.com");
        }
        await s.Profile.LoadCommand.ExecuteAsync(null);
        // The invitations are listed in the order they were sent.
        Assert.Equal(["Acme", "Beta"], s.Profile.Invitations.Select(i => i.CompanyName));

        // The test declines the second invitation and accepts the first. Accepting sets Company
        // and CompanyChanged, and the server has no invitations left.
        await s.Profile.DeclineInvitationCommand.ExecuteAsync(s.Profile.Invitations[1]);
        await s.Profile.AcceptInvitationCommand.ExecuteAsync(s.Profile.Invitations[0]);

        Assert.Equal("Acme", s.Profile.Company!.Name);
        Assert.Empty(s.Profile.Invitations);
        Assert.True(s.Profile.CompanyChanged);
        Assert.Empty(await s.C.Companies.GetInvitationsAsync());
    }

    [Fact]
    public async Task Ops_SectionsScreenSearchActionBackAndRefresh()
    {
        await using var s = await Session.StartAsync();
        await AppTestPlatform.RegisterAsync(s.Server, "bruno@example.com");
        using var bruno = await SignInAsync(s.Server, "bruno@example.com");
        // The first account is the operator, so the Operations section exists. Choosing it creates
        // Ops and starts its load.
        s.Profile.Section = SettingsSection.Operations;
        var ops = s.Profile.Ops!;
        await ops.LoadCommand.ExecutionTask!;
        Assert.Equal(["visao", "contas"], ops.Sections.Select(x => x.Path));
        // The overview counts both registered accounts.
        Assert.Equal("2", ops.Screen!.Blocks[0].Stats.Single(x => x.Label == "Contas").Value);

        await ops.SelectSectionCommand.ExecuteAsync("contas");
        // The search term has surrounding spaces, and exactly one row must still match.
        await ops.SearchAsync("q", " bruno ");
        var row = ops.Screen.Blocks[0].Rows.Single();
        await ops.OpenCommand.ExecuteAsync(row.Link);
        Assert.True(ops.CanGoBack);
        Assert.Equal("1", ops.Screen.Blocks[0].Details.Single(d => d.Label == "Sessões ativas").Value);
        // The detail screen's only action runs with a reason. The screen is then refreshed and
        // shows zero active sessions.
        await ops.RunAsync(ops.Screen.Blocks[1].Actions.Single(), null, "pedido do suporte");
        Assert.Equal("As sessões de Ana foram encerradas.", ops.Info);
        Assert.Equal("0", ops.Screen.Blocks[0].Details.Single(d => d.Label == "Sessões ativas").Value);

        // Back returns to the list, and refresh keeps the same path without a back step.
        await ops.BackCommand.ExecuteAsync(null);
        await ops.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("contas", false), (ops.Screen.Path, ops.CanGoBack));
        Assert.Single(ops.Screen.Blocks[0].Rows);
    }

    [AvaloniaFact]
    public async Task SettingsPage_OpensOverTheBoardsFromTheTopBar_ShowsTheChosenSection_AndSaysThereIsNoUpdater()
    {
        await using var server = StandIn.Start();
        await AppTestPlatform.RegisterAsync(server);
        // The test goes through the whole shell: it starts it, submits the login form, and then
        // waits until the main view model has loaded the avatar.
        var shell = new MainWindowViewModel();
        await shell.StartAsync();
        var form = (LoginViewModel)shell.CurrentPage!;
        (form.ServerUrl, form.Email, form.Password) = (server.Address.AbsoluteUri, "ana@example.com", "segredo123");
        await form.SubmitCommand.ExecuteAsync(null);
        var main = (MainViewModel)shell.CurrentPage!;
        await Eventually(() => Task.FromResult(main.UserAvatar is not null));
        // Logger.Sink is replaced with Warnings while the window is in use, so anything it records
        // fails the test at the end. The finally restores the previous sink.
        var warnings = new Warnings();
        var previous = Logger.Sink;
        Logger.Sink = warnings;
        var window = new MainWindow { DataContext = shell };
        try
        {
            window.Show();
            main.OpenSettingsPageCommand.Execute(null);
            await shell.Profile!.LoadCommand.ExecutionTask!;
            shell.SelectSectionCommand.Execute(SettingsSection.Plan);
            // RunJobs flushes the pending dispatcher work so the visual tree shows the selected
            // section before it is inspected.
            Dispatcher.UIThread.RunJobs();

            Assert.True(shell.IsSettingsOpen);
            Assert.Equal(("Ana", "ana@example.com", true), (shell.DisplayName, shell.Email, shell.IsAdmin));
            var page = window.GetVisualDescendants().OfType<ProfileView>().Single();
            // Each section is a StackPanel with the class section, and exactly one of them may be
            // visible.
            var shown = page.GetVisualDescendants().OfType<StackPanel>().Where(p => p.Classes.Contains("section") && p.IsVisible);
            Assert.Equal("PlanSection", Assert.Single(shown).Name);
            Assert.Contains("Plano grátis", page.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
            // No updater is available in this copy, so update checks are off and the status
            // explains why.
            Assert.False(shell.CanCheckForUpdates);
            Assert.Equal("As atualizações automáticas só existem na cópia instalada do Raltalix. Esta cópia não se atualiza sozinha.",
                shell.UpdateStatus);

            shell.CloseSettingsCommand.Execute(null);
            // Closing settings clears both the shell flag and the main view model's page, and the
            // page is cleared after the command returns.
            await Eventually(() => Task.FromResult(!shell.IsSettingsOpen && main.SettingsPage is null));
        }
        finally
        {
            Logger.Sink = previous;
        }
        Assert.Empty(warnings.Messages);
        await shell.SignOutAsync();
    }
}
