/*
 * Worker-side contract for webhook deliveries. The worker takes a due batch, then settles each
 * delivery as sent, or as failed with an error and an optional next attempt; PurgeAsync clears old
 * entries by cut-off time.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>
/// What the delivery worker works against: it is one queue for the service, not one per tenant — docs/webhooks.md.
/// </summary>
public interface IWebhookDeliveryRepository
{
    /// <summary>A batch of what is due, taken so that no other worker delivers it at the same time.</summary>
    Task<List<WebhookDelivery>> TakeDueAsync(int max);

    Task MarkSentAsync(Guid deliveryId);

    /// <summary>Counts the attempt; gives up and says why, once a delivery has failed too often.</summary>
    Task MarkFailedAsync(Guid deliveryId, string error, DateTime? nextAttempt);

    /// <summary>Drops what sat too long — and the outcomes that aged out with it.</summary>
    Task PurgeAsync(DateTime before);
}
