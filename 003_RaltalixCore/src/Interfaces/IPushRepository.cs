/*
 * Device registry and outbox contract for push delivery. A worker takes a batch with TakeDueAsync,
 * then settles each delivery with MarkSentAsync or MarkFailedAsync, passing a next attempt time
 * when it should be retried. Devices the store refuses are removed, and PurgeAsync clears entries
 * older than a cut-off. Store versions are kept per platform, together with a flag saying whether
 * a version has been announced.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>
/// What the push worker works against, and what a device registers through. None of it is per tenant: the outbox is one
/// queue for the service (docs/notifications.md).
/// </summary>
public interface IPushRepository
{
    /// <summary>Registers the device token for the user — the same device may come around again under somebody new,
    /// and one device hears about one person (US-181).
    /// </summary>
    Task RegisterAsync(Guid userId, PushPlatform platform, string token, string? appVersion = null);

    /// <summary>
    /// Takes the user id as well as the token, unlike the service-level call that takes only the
    /// token.
    /// </summary>
    Task UnregisterAsync(Guid userId, string token);

    /// <summary>A batch handed out to deliver — atomically, so two workers cannot take the same one (docs/webhooks.md).</summary>
    Task<List<PushDelivery>> TakeDueAsync(int max);

    /// <summary>
    /// Settles a delivery taken by TakeDueAsync as delivered.
    /// </summary>
    Task MarkSentAsync(Guid deliveryId);

    /// <summary>Counts what went wrong this time and gives up once it has gone wrong often enough (docs/webhooks.md).</summary>
    Task MarkFailedAsync(Guid deliveryId, string error, DateTime? nextAttempt);

    /// <summary>A device the store has turned away — refused, lost, or with an application that no longer exists.</summary>
    Task RemoveDeviceAsync(Guid deviceId);

    /// <summary>Drops what sat too long, and the outcomes that aged out with it (docs/webhooks.md).</summary>
    Task PurgeAsync(DateTime before);

    /// <summary>The application version the store last reported for a platform.</summary>
    Task<string?> GetStoreVersionAsync(PushPlatform platform);

    /// <summary>
    /// Records the store version for a platform and whether it has been announced;
    /// GetStoreVersionAsync reads the version back.
    /// </summary>
    Task SetStoreVersionAsync(PushPlatform platform, string version, bool announced);

    /// <summary>Every device of a platform still registered on an account.</summary>
    Task<List<PushTarget>> GetTargetsAsync(PushPlatform platform);
}
