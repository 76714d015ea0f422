/*
 * Checks server-side webhooks and API tokens. Both need a paid plan, webhook addresses pass
 * through the URL policy, deliveries reach a local listener, and a bearer token is held to its
 * access level and stops working once revoked.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Server;

namespace Raltalix.Tests.Server;

public class IntegrationTests
{
    /// <summary>Puts the account's workspace on the paid plan, as only a test's own code can.</summary>
    private static async Task PayAsync(StandInConnection c)
    {
        // Reaches the server's Store through its service container and writes the plan straight
        // into it, with no API call involved.
        var store = c.Server.App.Services.GetRequiredService<Store>();
        var tenant = (await c.Account.GetMeAsync()).TenantId;
        // Holds store.Gate while writing so the change does not overlap other code that locks the
        // same object. The plan runs 30 days from now.
        lock (store.Gate)
            store.Plans[tenant] = new TenantPlan(PlanKind.Paid, DateTime.UtcNow.AddDays(30));
    }

    [Fact]
    public async Task WebhookNeedsThePaidPlanAndASafeAddress()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var webhooks = new HttpWebhookService(c.Api);
        var board = await c.Boards.CreateBoardAsync("Obra");
        WebhookRequest To(string url) => new(WebhookKind.Slack, url, [WebhookEvent.TaskCreated]);

        // Before payment, adding any webhook fails on the plan. After payment, http, loopback and
        // localhost addresses are refused, and nothing is stored.
        await Assert.ThrowsAsync<PlanLimitException>(() => webhooks.AddAsync(board.Id, To("https://hooks.example.com/x")));
        await PayAsync(c);
        await Assert.ThrowsAsync<DomainException>(() => webhooks.AddAsync(board.Id, To("http://hooks.example.com/x")));
        await Assert.ThrowsAsync<DomainException>(() => webhooks.AddAsync(board.Id, To("https://127.0.0.1/x")));
        await Assert.ThrowsAsync<DomainException>(() => webhooks.AddAsync(board.Id, To("https://localhost/x")));
        Assert.Empty(await webhooks.GetAsync(board.Id));
    }

    [Fact]
    public async Task WebhookTestAndTaskEventsReachALoopbackListener()
    {
        // The server is started with the http-webhook switch so that the listener's plain-http
        // loopback address is accepted.
        await using var c = await StandInConnection.SignedUpAsync("--allow-http-webhooks", "true");
        await PayAsync(c);
        var webhooks = new HttpWebhookService(c.Api);
        var board = await c.Boards.CreateBoardAsync("Obra");
        var column = (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(board.Id)))[0];
        using var hook = new HookListener();
        var url = hook.Url;

        var webhook = (await webhooks.AddAsync(board.Id, new WebhookRequest(WebhookKind.Slack, url, [WebhookEvent.TaskCreated])))!;
        await webhooks.TestAsync(webhook.Id);
        // The test send and the task-created event arrive as separate requests and are read in
        // that order.
        Assert.Contains("Teste do Raltalix", await hook.ReceiveAsync());
        await c.Tasks.CreateAsync(new NewTask("Comprar tinta", board.Id, column.Id));
        // The event text names the actor, the quoted task title and the board in parentheses.
        Assert.Equal("Ana criou \"Comprar tinta\" (Obra)", JsonDocument.Parse(await hook.ReceiveAsync()).RootElement.GetProperty("text").GetString());

        // LastSentAt can be recorded after the listener already has the body, so this polls up to
        // 50 times at 100 ms, about five seconds, before the final check.
        for (var i = 0; i < 50 && (await webhooks.GetAsync(board.Id))[0].LastSentAt is null; i++)
            await Task.Delay(100, TestContext.Current.CancellationToken);
        Assert.NotNull((await webhooks.GetAsync(board.Id))[0].LastSentAt);
    }

    [Fact]
    public async Task ApiTokenIsShownOnceWorksAsBearerWithinItsAccessAndStopsWhenRevoked()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var request = new CreateApiTokenRequest("Planilha", ApiTokenAccess.Read, 30);
        // Creating a token is refused until the plan is paid.
        await Assert.ThrowsAsync<PlanLimitException>(() => c.Account.CreateApiTokenAsync(request));
        await PayAsync(c);

        var created = await c.Account.CreateApiTokenAsync(request);
        Assert.StartsWith(ApiTokens.Marker, created.Token);
        var listed = Assert.Single(await c.Account.GetApiTokensAsync());
        // The listed entry matches the created token by id and by the prefix ApiTokens.Prefix
        // gives for it.
        Assert.Equal((created.Info.Id, ApiTokens.Prefix(created.Token)), (listed.Id, listed.Prefix));

        // A bare HttpClient that carries only the bearer header shows that the token alone grants
        // access.
        using var http = new HttpClient { BaseAddress = c.Server.Address };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", created.Token);
        Assert.Equal(HttpStatusCode.OK, (await http.GetAsync("v1/boards", TestContext.Current.CancellationToken)).StatusCode);
        // A Read token may list boards, but creating one is Forbidden.
        Assert.Equal(HttpStatusCode.Forbidden, (await http.PostAsync("v1/boards", JsonContent.Create(new CreateBoardRequest("X")), TestContext.Current.CancellationToken)).StatusCode);

        await c.Account.DeleteApiTokenAsync(created.Info.Id);
        Assert.Empty(await c.Account.GetApiTokensAsync());
        // Once deleted, the same token gets Unauthorized.
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("v1/boards", TestContext.Current.CancellationToken)).StatusCode);
    }
}
