namespace Raltalix.Core.Plans;

/// <summary>Os planos pagos disponíveis para assinatura — sem o Free.</summary>
public enum PaidPlan { Pessoal, Equipe }

/// <summary>
/// Paid limits come from the plan contracted; Free and Complimentary carry no subscription.
/// </summary>
public enum PlanKind
{
    /// <summary>Gratuito.</summary>
    Free,

    /// <summary>Com assinatura ativa, limites definidos pelo plano contratado.</summary>
    Paid,

    /// <summary>Plano cortesia.</summary>
    Complimentary,
}
