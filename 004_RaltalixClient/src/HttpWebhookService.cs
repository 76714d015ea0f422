/*
 * Manages a board's webhooks with one call per operation on the shared ApiClient. Listing and
 * adding go through the board, while enabling, event changes, deletion and test sends address the
 * webhook by its own id. Callers therefore need an id returned by AddAsync or GetAsync.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Automations;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IWebhookService"/> over the server — the shape counterpart of SupabaseWebhookService.
/// </summary>
public sealed class HttpWebhookService : IWebhookService
{
    private readonly ApiClient _api;

    public HttpWebhookService(ApiClient api) => _api = api;

    public Task<List<BoardWebhook>> GetAsync(Guid boardId) => _api.GetAsync<List<BoardWebhook>>($"boards/{boardId}/webhooks");

    /// <summary>
    /// The nullable result is passed straight through from PostAsync.
    /// </summary>
    public Task<BoardWebhook?> AddAsync(Guid boardId, WebhookRequest request)
        => _api.PostAsync<BoardWebhook>($"boards/{boardId}/webhooks", request);

    /// <summary>
    /// Reuses the automation enable body, so this route gets the same wire shape as enabling an
    /// automation.
    /// </summary>
    public Task SetEnabledAsync(Guid webhookId, bool enabled) => _api.PutAsync($"webhooks/{webhookId}/enabled", new AutomationEnabledRequest(enabled));

    public Task SetEventsAsync(Guid webhookId, List<WebhookEvent> events) => _api.PutAsync($"webhooks/{webhookId}/events", new WebhookEventsRequest(events));

    public Task DeleteAsync(Guid webhookId) => _api.DeleteAsync($"webhooks/{webhookId}");

    public Task TestAsync(Guid webhookId) => _api.PostAsync($"webhooks/{webhookId}/test");
}
