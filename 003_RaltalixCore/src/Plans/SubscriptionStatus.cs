namespace Raltalix.Core.Plans;

/// <summary>Status de assinatura que a aplicação considera; <see cref="None"/> é tratado como "sem assinatura ativa".</summary>
public enum SubscriptionStatus
{
    /// <summary>
    /// The default value, so an unset status reads as no active subscription.
    /// </summary>
    None,

    Trialing,

    Active,

    PastDue,

    Canceled,
}
