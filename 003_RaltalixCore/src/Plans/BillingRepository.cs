/*
 * Contract for tenant billing storage. It links payment customers and app-store subscriptions to
 * tenants and applies their states. It counts and syncs billable seats, and records notification
 * ids so retried webhooks act only once.
 */
namespace Raltalix.Core.Plans;

public enum BillingInterval { Monthly, Yearly }

public interface IBillingRepository
{
    Task<TenantBilling> GetAsync(Guid tenantId);
    /// <summary>Which tenant owns this Stripe customer — null if none.</summary>
    Task<Guid?> TenantOfCustomerAsync(string customerId);
    Task SetCustomerAsync(Guid tenantId, string customerId);
    Task ApplyAsync(Guid tenantId, SubscriptionState state);
    /// <summary>Members who count as a billable seat — the admin is free.</summary>
    Task<int> CountSeatsAsync(Guid tenantId);
    /// <summary>Paid, subscribed tenants whose quantity must track their seats.</summary>
    Task<List<(Guid TenantId, string SubscriptionId, int Seats)>> GetSeatsToSyncAsync();
    Task SetSeatsBilledAsync(Guid tenantId, int seats);
    /// <summary>Hands the subscription from one tenant to another.</summary>
    Task TransferSubscriptionAsync(Guid fromTenantId, Guid toTenantId);

    Task ApplyStoreAsync(Guid tenantId, StoreSubscriptionState state);
    /// <summary>
    /// Keyed by store plus original id, so equal ids from different stores resolve separately.
    /// </summary>
    Task<Guid?> TenantOfStoreSubscriptionAsync(string store, string originalId);
    /// <summary>
    /// Each entry already carries its tenant, so a refresh needs no extra lookup per subscription.
    /// </summary>
    Task<List<(string ProductId, string OriginalId, Guid TenantId)>> GetStoreSubscriptionsToRefreshAsync();

    /// <summary>False when this notification was already processed — the
    /// webhook retries, and acting twice must be a no-op.</summary>
    Task<bool> TryRecordEventAsync(string eventId, string type);
}
