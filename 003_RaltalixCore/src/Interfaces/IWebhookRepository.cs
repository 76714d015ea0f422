/*
 * Webhook configuration storage for boards. It extends the outbox, so the same store also queues
 * events, and it covers listing, adding, enabling or disabling, setting events, deleting and
 * sending a test.
 */
using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

public interface IWebhookRepository : IWebhookOutbox
{
    Task<List<BoardWebhook>> GetByBoardAsync(Guid boardId);

    Task AddAsync(BoardWebhook webhook);

    Task SetEnabledAsync(Guid webhookId, bool enabled);

    Task SetEventsAsync(Guid webhookId, List<WebhookEvent> events);

    /// <summary>Takes the webhook and its whole outbox with it.</summary>
    Task DeleteAsync(Guid webhookId);

    /// <summary>Queues a ping so the person who just configured the webhook can see whether it reaches them.</summary>
    Task EnqueueTestAsync(Guid webhookId);
}
