/*
 * Stand-in for the app's API server: what the store keeps about board webhooks. The webhooks
 * themselves, and the queue of deliveries waiting to be sent (each with when it is due and whether
 * the sender has taken it). Queuing a delivery releases WebhooksDue, so the sender wakes at once.
 * Callers hold Gate.
 */
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

/// <summary>A delivery in the queue: due at DueAt, out with the sender while Taken.</summary>
public sealed class QueuedDelivery
{
    public required WebhookDelivery Delivery { get; set; }
    public required DateTime QueuedAt { get; init; }
    public DateTime DueAt { get; set; }
    public bool Taken { get; set; }
}

public sealed partial class Store
{
    public readonly List<BoardWebhook> Webhooks = [];
    public readonly List<QueuedDelivery> WebhookQueue = [];

    /// <summary>Released whenever a delivery is queued.</summary>
    public readonly SemaphoreSlim WebhooksDue = new(0);
}
