/*
 * Plan and subscription enums: where limits come from, the state of a subscription and the two
 * paid tiers.
 */
namespace Raltalix.Core.Plans;

using Raltalix.Core.Enums;

/// <summary>Who sets the limits. Free tiers are fixed; Paid reads the workspace
/// subscription, which defaults to free when there is none; Complimentary is set
/// on the workspace by an admin and overrides the subscription.</summary>
public enum PlanKind { Free, Paid, Complimentary }

public enum SubscriptionStatus { None, Trialing, Active, PastDue, Canceled }

public enum PaidPlan { Pessoal, Equipe }
