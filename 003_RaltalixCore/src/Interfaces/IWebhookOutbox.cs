/*
 * Two queueing calls, one keyed by board and one by task, each with an event type and optional
 * detail text.
 */
using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Says that a task or a board changed, so the webhooks interested hear about it. Queueing only (docs/webhooks.md).
/// </summary>
public interface IWebhookOutbox
{
    /// <summary>Queues a board's own change — its columns, its settings, its name, its having been archived.</summary>
    Task PublishBoardAsync(Guid boardId, WebhookEvent ev, string? detail = null);

    /// <summary>
    /// Queues a change to one task.
    /// </summary>
    Task PublishAsync(Guid taskId, WebhookEvent ev, string? detail = null);
}
