/*
 * Per-board webhook management; it also inherits PublishAsync from IWebhookOutbox, so an
 * implementation must publish events as well.
 */
using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

public interface IWebhookRepository : IWebhookOutbox
{
    Task<List<BoardWebhook>> GetByBoardAsync(Guid boardId);
    Task AddAsync(BoardWebhook webhook);
    Task SetEnabledAsync(Guid webhookId, bool enabled);
    Task DeleteAsync(Guid webhookId);
    Task EnqueueTestAsync(Guid webhookId);
}
