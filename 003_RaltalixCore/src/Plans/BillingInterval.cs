namespace Raltalix.Core.Plans;

/// <summary>O ciclo de cobrança de uma assinatura — mensal ou anual.</summary>
public enum BillingInterval { Monthly, Yearly }
