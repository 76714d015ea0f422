/*
 * Runs the sign-in, sign-up and session endpoints end to end through the app's client classes,
 * with a new server per test from StandInConnection. Each test registers through Signup, then
 * signs in through Session, which saves the rotating refresh token in Tokens. Later calls through
 * Account, BoardQueries and TaskQueries depend on that signed-in session. SessionFrom builds a
 * separate session from a saved refresh token, which checks whether the server still accepts that
 * token.
 */
using System.Net;
using System.Web;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Models;

namespace Raltalix.Tests.Server;

public class SignInTests
{
    [Fact]
    public async Task SignsInRenewsWithRotationAndSignsOut()
    {
        await using var c = StandInConnection.Start();
        await c.Signup.RegisterAsync("Ana", "ana@example.com", "segredo123");

        // The email differs from the registered one in both padding and case, so this sign-in
        // succeeds only if the server trims the address and compares it without case.
        await c.Session.SignInAsync(" ANA@example.com ", "segredo123");
        // Keeps the refresh token saved by sign-in, so it can be compared after renewal and
        // replayed.
        var first = c.Tokens.Token;
        Assert.Equal("Ana", (await c.Account.GetMeAsync()).Name);

        await c.Session.RenewAccessTokenAsync();
        // Renewal must save a different refresh token; an unchanged value would mean no rotation.
        Assert.NotEqual(first, c.Tokens.Token);
        Assert.Equal("Ana", (await c.Account.GetMeAsync()).Name);
        // The refresh token is spent once used.
        Assert.False(await c.SessionFrom(first).TryResumeAsync());

        // Captures the rotated token just before sign-out, so the check below is about sign-out
        // and not about reuse.
        var last = c.Tokens.Token;
        await c.Session.SignOutAsync();
        // A fresh session holding the last token is refused, so signing out ends the token on the
        // server and does not only clear the local store.
        Assert.False(await c.SessionFrom(last).TryResumeAsync());
    }

    [Fact]
    public async Task RefusesWrongPasswordBadSignupAndMissingToken()
    {
        await using var c = StandInConnection.Start();
        await c.Signup.RegisterAsync("Ana", "ana@example.com", "segredo123");

        var wrong = await Assert.ThrowsAsync<DomainException>(() => c.Session.SignInAsync("ana@example.com", "errada123"));
        Assert.Equal("E-mail ou senha incorretos.", wrong.Message);
        // A failed sign-in must leave the session signed out.
        Assert.False(c.Session.IsSignedIn);

        // Registering the same address a second time is refused, and the exact message is checked.
        Assert.Equal("Já existe uma conta com este e-mail.",
            (await Assert.ThrowsAsync<DomainException>(() => c.Signup.RegisterAsync("Ana", "ana@example.com", "outra1234"))).Message);
        // A five-character password is refused, and the message is checked verbatim.
        Assert.Equal("A senha precisa de pelo menos 8 caracteres.",
            (await Assert.ThrowsAsync<DomainException>(() => c.Signup.RegisterAsync("Bia", "bia@example.com", "curta"))).Message);

        // A plain GET on the shared HttpClient bypasses ApiClient, and a protected route is
        // expected to answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await c.Http.GetAsync("v1/boards", TestContext.Current.CancellationToken)).StatusCode);
    }

    [Fact]
    public async Task ProviderSignInChecksTheCodeVerifier()
    {
        await using var c = StandInConnection.Start();
        Assert.Contains("google", await c.Signup.GetProvidersAsync());
        // Redirects are off so the authorize response's Location header can be read instead of
        // followed.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        // Acts as the browser: requests the authorize URL, checks that the redirect goes back to
        // the given redirect URI, and returns the redirect's query parameters for completing
        // sign-in.
        async Task<IReadOnlyDictionary<string, string>> AuthorizeAsync(ProviderSignIn signIn)
        {
            var location = (await browser.GetAsync(signIn.AuthorizeUrl, TestContext.Current.CancellationToken)).Headers.Location!;
            Assert.StartsWith(signIn.RedirectUri, location.AbsoluteUri);
            var query = HttpUtility.ParseQueryString(location.Query);
            return query.AllKeys.ToDictionary(k => k!, k => query[k]!);
        }

        var signIn = c.Session.BeginProviderSignIn("google", "http://127.0.0.1:1/callback");
        // A second, independent attempt, used only to supply a different verifier.
        var other = c.Session.BeginProviderSignIn("google", "http://127.0.0.1:1/callback");

        // Completing with another attempt's verifier must fail, so the server ties the
        // authorization to the verifier of the attempt that began it.
        await Assert.ThrowsAsync<DomainException>(async () =>
            await c.Session.CompleteProviderSignInAsync(signIn with { Verifier = other.Verifier }, await AuthorizeAsync(signIn)));
        // A new authorize round is made for the real completion instead of reusing the parameters
        // from the refused attempt.
        await c.Session.CompleteProviderSignInAsync(signIn, await AuthorizeAsync(signIn));

        // The provider account is named from the provider and, like a registered account, gets one
        // starting board.
        Assert.Equal("Google", (await c.Account.GetMeAsync()).Name);
        Assert.Single(await c.BoardQueries.GetBoardsAsync());
    }

    [Fact]
    public async Task RegisteringGivesTheWelcomeBoard()
    {
        await using var c = await StandInConnection.SignedUpAsync();

        var board = Assert.Single(await c.BoardQueries.GetBoardsAsync());
        Assert.Equal("Comece por aqui", board.Name);
        // Board-level queries take a scope; the personal board is reached with
        // TaskScope.Board(null) further down.
        var scope = TaskScope.Board(board.Id);
        var columns = await c.BoardQueries.GetColumnsAsync(scope);
        Assert.Equal(["A fazer", "Em andamento", "Concluído"], columns.Select(col => col.Name));
        // The welcome board has exactly one custom field, and each task's value for it must be one
        // of that field's option ids as text.
        var effort = Assert.Single(await c.BoardQueries.GetFieldsAsync(scope));

        var tasks = await c.TaskQueries.GetTasksAsync(scope, TaskListFilter.Active, StandInConnection.Today);
        Assert.Equal(12, tasks.Count);
        // Exactly one of the 12 tasks is completed, and it sits in the third column.
        Assert.Equal(columns[2].Id, Assert.Single(tasks, t => t.CompletedAt is not null).ColumnId);
        Assert.All(tasks, t => Assert.Contains(t.FieldValues[effort.Id], effort.Options.Select(o => o.Id.ToString())));
        // Only one task has a checklist, and it has 4 items.
        Assert.Equal(4, Assert.Single(tasks, t => t.ChecklistTotal > 0).ChecklistTotal);
        Assert.Equal(2, (await c.BoardQueries.GetLabelsAsync(scope)).Count);

        // The personal board starts with the default columns.
        Assert.Equal(4, (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null))).Count);
    }
}
