namespace Raltalix.Core.Interfaces;

/// <summary>
/// A outbox de webhooks.
/// </summary>
public interface IWebhookDeliveryRepository
{
    /// <summary>
    /// Entrega itens vencidos marcando-os como "in-flight" para o worker, como na
    /// outbox de push — senão dois ticks podem pegar a mesma linha.
    /// </summary>
    Task<List<WebhookDelivery>> TakeDueAsync(int max);

    /// <summary>
    /// Call only for a delivery taken by TakeDueAsync; otherwise the in-flight mark stays set.
    /// </summary>
    Task MarkSentAsync(Guid deliveryId);

    /// <summary>
    /// Reagenda (com backoff) ou marca como morta.
    /// </summary>
    Task MarkFailedAsync(Guid deliveryId, string error, DateTime? nextAttempt);

    /// <summary>Remove deliveries já entregues (ou mortas) antigas — retenção.</summary>
    Task PurgeAsync(DateTime before);
}
