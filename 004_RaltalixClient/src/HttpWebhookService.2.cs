/*
 * Manages a board's outgoing webhooks over the API. Listing and adding go by board, while
 * enabling, deleting and testing go by webhook id.
 */
using System.Net.Http.Json;
using Raltalix.Core.Automations;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>Outgoing webhooks against the Raltalix API.</summary>
public sealed class HttpWebhookService(ApiClient api) : IWebhookService
{
    public Task<List<BoardWebhook>> GetAsync(Guid boardId)
        => api.GetAsync<List<BoardWebhook>>($"boards/{boardId}/webhooks");

    public Task<BoardWebhook> AddAsync(Guid boardId, WebhookRequest request)
        => api.PostAsync<BoardWebhook>($"boards/{boardId}/webhooks", request);

    /// <summary>
    /// The enabled flag travels in AutomationEnabledRequest, the same request type the automation
    /// service sends for its own switch.
    /// </summary>
    public Task SetEnabledAsync(Guid webhookId, bool enabled)
        => api.PutAsync($"webhooks/{webhookId}/enabled", new AutomationEnabledRequest(enabled));

    public Task DeleteAsync(Guid webhookId) => api.DeleteAsync($"webhooks/{webhookId}");

    public Task TestAsync(Guid webhookId) => api.PostAsync($"webhooks/{webhookId}/test");
}
