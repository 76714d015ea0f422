namespace Raltalix.Core.Interfaces;

public enum PushPlatform { Android, iOS }

/// <summary>Armazenamento da outbox de push notifications (devices + deliveries).</summary>
public interface IPushRepository
{
    /// <summary>
    /// The user id comes from the caller; IPushDeviceService passes the current user so a client
    /// cannot register tokens for another account.
    /// </summary>
    Task RegisterAsync(Guid userId, PushPlatform platform, string token);
    Task UnregisterAsync(Guid userId, string token);

    /// <summary>Entrega itens vencidos marcando-os como "in-flight" para o worker.</summary>
    Task<List<PushDelivery>> TakeDueAsync(int max);

    /// <summary>
    /// Call only for a delivery taken by TakeDueAsync, so the in-flight mark is cleared and the
    /// worker does not send it twice.
    /// </summary>
    Task MarkSentAsync(Guid deliveryId);

    /// <summary>Reagenda (com backoff) ou marca como morta (alta contagem de retries).</summary>
    Task MarkFailedAsync(Guid deliveryId, string error, DateTime? nextAttempt);

    /// <summary>Remove o device quando o token está inválido.</summary>
    Task RemoveDeviceAsync(Guid deviceId);

    /// <summary>Remove deliveries já entregues (ou mortas) antigas — retenção.</summary>
    Task PurgeAsync(DateTime before);
}
