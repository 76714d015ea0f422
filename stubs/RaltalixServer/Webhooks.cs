/*
 * Stand-in for the app's API server: board webhook routes, served by Core's WebhookService. The
 * address of a new webhook goes through Core's WebhookUrlPolicy: https only and nothing on the
 * machine itself, unless the stand-in was started with --allow-http-webhooks true (for runs and
 * tests that listen on loopback). Integrations stay a paid-plan feature (PlanService).
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Webhooks
{
    public static void MapWebhooks(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("boards/{boardId:guid}/webhooks", (Guid boardId, IWebhookService webhooks) => webhooks.GetAsync(boardId));
        v1.MapPost("boards/{boardId:guid}/webhooks", (Guid boardId, WebhookRequest body, IWebhookService webhooks) => webhooks.AddAsync(boardId, body));
        v1.MapPut("webhooks/{id:guid}/enabled", (Guid id, AutomationEnabledRequest body, IWebhookService webhooks) => webhooks.SetEnabledAsync(id, body.Enabled));
        v1.MapPut("webhooks/{id:guid}/events", (Guid id, WebhookEventsRequest body, IWebhookService webhooks) => webhooks.SetEventsAsync(id, body.Events));
        v1.MapDelete("webhooks/{id:guid}", (Guid id, IWebhookService webhooks) => webhooks.DeleteAsync(id));
        v1.MapPost("webhooks/{id:guid}/test", (Guid id, IWebhookService webhooks) => webhooks.TestAsync(id));
    }

    /// <summary>The address rule, as the stand-in was started.</summary>
    public static WebhookUrlPolicy Policy(IConfiguration configuration) =>
        new(configuration.GetValue<bool>("allow-http-webhooks"));
}
