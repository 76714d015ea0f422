namespace Raltalix.Core.Plans;

/// <summary>
/// Maps tenants to a billing provider's customers and subscriptions.
/// </summary>
public interface IBillingRepository
{
    Task<TenantBilling?> GetAsync(Guid tenantId);
    /// <summary>Tenant dono de uma cobrança, a partir do id do cliente no provedor.</summary>
    Task<Guid?> TenantOfCustomerAsync(string customerId);
    Task SetCustomerAsync(Guid tenantId, string customerId);
    Task ApplyAsync(Guid tenantId, SubscriptionState state);
    Task<int> CountSeatsAsync(Guid tenantId);
    /// <summary>Assinaturas com a contagem de seats e o id da assinatura no provedor — para sincronização de seats.</summary>
    Task<List<(Guid TenantId, string SubscriptionId, int Seats)>> GetSeatsToSyncAsync();
    Task SetSeatsBilledAsync(Guid tenantId, int seats);
    /// <summary>
    /// Moves the subscription between tenants, so the seat count should be synced again.
    /// </summary>
    Task TransferSubscriptionAsync(Guid fromTenantId, Guid toTenantId);
    /// <summary>False quando o eventId já foi processado.</summary>
    Task<bool> TryRecordEventAsync(string eventId, string type);
}
