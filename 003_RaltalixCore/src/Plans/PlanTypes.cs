using Raltalix.Core.Exceptions;

namespace Raltalix.Core.Plans;

/// <summary>The free plan's limits, as the server is configured; with Enabled off nothing is limited.</summary>
public class PlanLimits
{
    public bool Enabled { get; set; } = true;
    public int FreeBoards { get; set; } = 3;
    public long FreeAttachmentBytes { get; set; } = 10L * 1024 * 1024;
    public long FreeStorageBytes { get; set; } = 100L * 1024 * 1024;
    public long PersonalStorageBytes { get; set; } = 10L * 1024 * 1024 * 1024;
    public long TeamStorageBytes { get; set; } = 100L * 1024 * 1024 * 1024;
    public int FreeAssistantActions { get; set; } = 20;
}

/// <summary>A tenant's plan: Paid counts until PaidUntil; Complimentary always.</summary>
public record TenantPlan(PlanKind Kind, DateTime? PaidUntil)
{
    public bool IsUnlocked(DateTime utcNow) => Kind switch
    {
        PlanKind.Complimentary => true,
        PlanKind.Paid => PaidUntil is { } until && until > utcNow,
        _ => false,
    };
}

/// <summary>What the plan allows now; a null limit means none applies.</summary>
public record PlanStatus(
    bool Enabled,
    PlanKind Kind,
    bool Unlocked,
    DateTime? PaidUntil,
    int? BoardsAllowed,
    long? AttachmentSizeLimitBytes,
    bool AutomationsEnabled,
    bool IntegrationsEnabled,
    bool CanCreateBoard,
    bool ManagedByAdmin,
    long StorageUsed,
    long? StorageLimit);

/// <summary>A limit of the free plan was reached; the message says which.</summary>
public class PlanLimitException(string message) : DomainException(message);

/// <summary>A tenant's payment customer and subscription, as stored.</summary>
public record TenantBilling(Guid TenantId, string? CustomerId, string? SubscriptionId, PaidPlan Plan, SubscriptionStatus Status, DateTime? PaidUntil, bool CancelAtPeriodEnd);

/// <summary>A subscription as the payment processor reports it.</summary>
public record SubscriptionState(string SubscriptionId, PaidPlan Plan, SubscriptionStatus Status, DateTime? PaidUntil, bool CancelAtPeriodEnd, int Seats);
