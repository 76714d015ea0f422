/*
 * Drives ShellViewModel through sign-in, resuming a stored session, a session the server ends, and
 * requests from the host platform, each against its own StandIn server. SignedInShellAsync
 * registers an account, starts a shell, requires the sign-in page and submits its form, so each
 * test begins signed in. AppTestPlatform keeps shared state such as per-address token stores and
 * parked host requests, and the constructor resets it before every test.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;

namespace Raltalix.Tests.App;

[Collection(nameof(AppTestPlatform))]
public class ShellTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and clears
    /// what earlier tests left in AppTestPlatform.
    /// </summary>
    public ShellTests() => AppTestPlatform.Reset();

    private static async Task<ShellViewModel> SignedInShellAsync(StandIn server)
    {
        await AppTestPlatform.RegisterAsync(server);
        var shell = new ShellViewModel();
        await shell.StartAsync();
        // A new account has no stored token, so StartAsync must land on the sign-in page; IsType
        // fails the test otherwise and returns the typed form.
        var form = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        form.ServerUrl = server.Address.AbsoluteUri;
        form.Email = "ana@example.com";
        form.Password = "segredo123";
        await form.SubmitCommand.ExecuteAsync(null);
        return shell;
    }

    [Fact]
    public async Task SignIn_OpensTheMainPage_AndSignOutReturnsToSignIn()
    {
        await using var server = StandIn.Start();
        var shell = await SignedInShellAsync(server);

        Assert.True(shell.Connection!.Session.IsSignedIn);
        Assert.IsType<MainViewModel>(shell.CurrentPage);

        await shell.LogoutCommand.ExecuteAsync(null);

        var form = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        Assert.Null(form.Error);
        // Signing out drops the connection and clears the token stored for this server address, so
        // a later start cannot resume it.
        Assert.Null(shell.Connection);
        Assert.Null(AppTestPlatform.TokenStores[server.Address].Token);
    }

    [Fact]
    public async Task Start_ResumesTheStoredSession_WhileItStillRenews()
    {
        await using var server = StandIn.Start();
        await SignedInShellAsync(server);

        // A second shell finds the token the first sign-in stored and goes straight to the main
        // page.
        var again = new ShellViewModel();
        await again.StartAsync();
        Assert.True(again.Connection!.Session.IsSignedIn);
        Assert.IsType<MainViewModel>(again.CurrentPage);

        // With a token the server never issued, renewal fails and the shell falls back to sign-in,
        // keeping the server address in the form.
        AppTestPlatform.TokenStores[server.Address].Token = "gasto";
        var stale = new ShellViewModel();
        await stale.StartAsync();
        Assert.Null(stale.Connection);
        Assert.Equal(server.Address.AbsoluteUri, Assert.IsType<LoginViewModel>(stale.CurrentPage).ServerUrl);
    }

    [AvaloniaFact]
    public async Task SessionEnd_ReturnsToSignInWithTheMessage()
    {
        await using var server = StandIn.Start();
        var shell = await SignedInShellAsync(server);
        using var http = new HttpClient { BaseAddress = server.Address };
        // Revoking the stored token on the server makes the client's next renewal fail.
        await http.PostAsync("connect/revoke", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["token"] = AppTestPlatform.TokenStores[server.Address].Token!,
        }));

        // The shell handles the expiry through work posted to the UI thread, so RunJobs has to run
        // before the page is checked.
        await Assert.ThrowsAsync<SessionExpiredException>(() => shell.Connection!.Session.RenewAccessTokenAsync());
        Dispatcher.UIThread.RunJobs();

        Assert.Equal("Sua sessão expirou. Entre de novo para continuar.", Assert.IsType<LoginViewModel>(shell.CurrentPage).Error);
        Assert.Null(shell.Connection);
    }

    /// <summary>Lets the UI thread run until <paramref name="done"/>.</summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        // Polls up to 100 times, 50 ms apart (about five seconds), running queued UI-thread jobs
        // between checks; the final assert turns a timeout into a failure.
        for (var i = 0; i < 100 && !await done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        Assert.True(await done());
    }

    [AvaloniaFact]
    public async Task HostRequests_AParkedOpenWaitsForTheMainScreen_ActionsAndSharedTasksAreApplied()
    {
        await using var server = StandIn.Start();
        var shell = await SignedInShellAsync(server);
        // Two active tasks are read before signing out: the first is opened later and the second
        // snoozed.
        var tasks = await shell.Connection!.TaskQueries.GetTasksAsync(new TaskScope(null, true), TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        var (open, snoozed) = (tasks[0].Id, tasks[1].Id);
        await shell.LogoutCommand.ExecuteAsync(null);

        // Requested while signed out, the open is parked in PendingTaskToOpen until a main screen
        // exists.
        AppPlatform.RequestOpenTask(open);
        Assert.Equal(open, AppPlatform.PendingTaskToOpen);
        var form = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        // The form keeps the server address and email from before sign-out, so only the password
        // is filled in again.
        form.Password = "segredo123";
        await form.SubmitCommand.ExecuteAsync(null);
        await Until(() => Task.FromResult(shell.Sheets.OfType<TaskDetailViewModel>().Any(s => s.Card.Task.Id == open)));
        Assert.Null(AppPlatform.PendingTaskToOpen);

        var queries = shell.Connection!.TaskQueries;
        AppPlatform.RequestTaskAction(open, PushTaskAction.Complete);
        AppPlatform.RequestTaskAction(snoozed, PushTaskAction.Snooze);
        AppPlatform.RequestNewTask(SharedTask.FromShared(null, "Comprar pão\nna padaria"));
        // A snooze shows up as a due date of tomorrow, and the shared text's first line becomes
        // the title of the task shown in a new sheet.
        await Until(async () => (await queries.GetTaskAsync(open))!.CompletedAt is not null
            && (await queries.GetTaskAsync(snoozed))!.DueDate == DateOnly.FromDateTime(DateTime.Now).AddDays(1)
            && shell.Sheets.OfType<TaskDetailViewModel>().Any(s => s.Card.Task.Title == "Comprar pão"));
    }
}
