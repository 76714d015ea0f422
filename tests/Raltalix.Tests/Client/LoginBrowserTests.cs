/*
 * Tests LoopbackLoginBrowser, which takes a function that builds the authorize URL from a loopback
 * redirect URI and opens that URL in the browser. It then returns the redirect URI together with
 * the decoded query of the request that came back. ScriptedBrowser stands in for the system
 * browser and makes those requests itself.
 */
using System.Net;
using Raltalix.Client;

namespace Raltalix.Tests.Client;

public class LoginBrowserTests
{
    /// <summary>Plays the system browser: on Open, does what the provider's redirect would make it do.</summary>
    private sealed class ScriptedBrowser(Func<Uri, Task> open) : SystemBrowser
    {
        /// <summary>
        /// Kept so the test can await the scripted requests and read the page reply after
        /// SignInAsync returns.
        /// </summary>
        public Task? Visit { get; private set; }
        public override void Open(Uri url) => Visit = open(url);
    }

    [Fact]
    public async Task SignIn_ReturnsTheQueryOfTheRedirect()
    {
        using var http = new HttpClient();
        string? redirect = null;
        HttpResponseMessage? page = null;
        var browser = new ScriptedBrowser(async url =>
        {
            Assert.Equal("https://id.example/authorize", url.AbsoluteUri);
            // A stray request on another path is answered 404 and must not end the wait.
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(new Uri(new Uri(redirect!), "/favicon.ico"))).StatusCode);
            // The %2F in the code must come back decoded as "/".
            page = await http.GetAsync(redirect + "?code=c%2F1&state=s1");
        });

        var (uri, query) = await new LoopbackLoginBrowser(browser).SignInAsync(r =>
        {
            redirect = r;
            return new Uri("https://id.example/authorize");
        }, TestContext.Current.CancellationToken);
        await browser.Visit!;

        Assert.StartsWith("http://127.0.0.1:", uri);
        Assert.Equal(redirect, uri);
        Assert.Equal(new Dictionary<string, string> { ["code"] = "c/1", ["state"] = "s1" }, query);
        Assert.Equal(HttpStatusCode.OK, page!.StatusCode);
        Assert.Equal("text/html", page.Content.Headers.ContentType?.MediaType);
    }

    [Fact]
    public async Task SignIn_StopsWaitingWhenCancelled()
    {
        using var cancel = new CancellationTokenSource();
        // No redirect ever arrives, so only the cancellation can end SignInAsync.
        var browser = new ScriptedBrowser(_ => { cancel.Cancel(); return Task.CompletedTask; });

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new LoopbackLoginBrowser(browser).SignInAsync(_ => new Uri("https://id.example/authorize"), cancel.Token));
    }
}
