/*
 * Contract for managing a board's outgoing webhooks: listing them by board and adding one from a
 * request. Each webhook is then enabled, given events, deleted or test-pinged by its own id.
 */
using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

public interface IWebhookService
{
    Task<List<BoardWebhook>> GetAsync(Guid boardId);
    Task<BoardWebhook> AddAsync(Guid boardId, WebhookRequest request);
    Task SetEnabledAsync(Guid webhookId, bool enabled);
    Task SetEventsAsync(Guid webhookId, List<WebhookEvent> events);
    Task DeleteAsync(Guid webhookId);

    /// <summary>Sends a one-off ping and reports whether it was accepted.
    /// Thrown back to the caller — the settings screen shows it.</summary>
    Task TestAsync(Guid webhookId);
}
