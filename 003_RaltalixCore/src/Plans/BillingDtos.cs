/*
 * data shapes for billing: the body that asks to buy a plan, the status the ui reads, the app's
 * report of a store purchase, our stored copy of a store subscription, and the url the browser is
 * sent to. StoreProducts ties the two store product ids to billing intervals both ways: For picks
 * the id a purchase intent writes, and IntervalOf reads the interval back from the id an order
 * carries. For Yearly the round trip gives raltalix_pessoal_yearly and then Yearly again.
 */
using System;
using System.Collections.Generic;

namespace Raltalix.Core.Plans
{
    /// <summary>the body of POST /api/billing/checkout: which plan and period</summary>
    public record CheckoutRequest(PaidPlan Plan, BillingInterval Interval);

    /// <summary>GET /api/billing/status: which plan not just "free|paid" - the ui does the "you are already on this plan" logic</summary>
    public record BillingStatus(
        bool Enabled,
        bool IsPayer,
        PaidPlan Plan,
        SubscriptionStatus Status,
        bool CancelAtPeriodEnd,
        bool TrialAvailable,
        int TrialDays,
        bool CanSubscribe,
        bool CanManage,
        // where the current plan came from: "stripe" | "google" | "apple" | null
        string? Source = null,
        // which stores this account pays through: ["google", "apple"]
        // the ui reads that to show "manage at the provider" instead of the processor panel
        List<string>? Stores = null,
        // whether the app may buy from the stores at all (IAP on this platform)
        bool StoreSubscribe = false,
        // the opaque token to hand to a provider's purchase button
        // the app/web never sees the account id itself
        Guid? AccountToken = null);

    /// <summary>
    /// the ids a store console assigns, the same on apple, google, and here, <br/>
    /// so one product == one plan in every store instead of a translation table
    /// </summary>
    public static class StoreProducts
    {
        /// <summary>
        /// store names as lowercase strings. StorePurchaseRequest.Store and
        /// StoreSubscriptionState.Store are plain strings, so nothing in these types checks a value
        /// against these constants.
        /// </summary>
        public const string Apple = "apple";
        public const string Google = "google";

        /// <summary>
        /// For returns Yearly only for BillingInterval.Yearly, and every other interval gets
        /// Monthly. IntervalOf matches these ids exactly and is case sensitive, so an unknown id,
        /// one with other casing, or null gives null rather than a guess.
        /// </summary>
        public const string Monthly = "raltalix_pessoal_monthly";
        /// <summary>
        /// changing either id changes what IntervalOf accepts, so stored ProductIds from earlier
        /// purchases would then map to null.
        /// </summary>
        public const string Yearly = "raltalix_pessoal_yearly";

        /// <summary>the product a purchase intent writes so the matching order carries it</summary>
        public static string For(BillingInterval interval) => interval == BillingInterval.Yearly ? Yearly : Monthly;

        /// <summary>
        /// the billing interval a store product was bought under
        /// <para>read from the id instead of trusting the app to say so<br/>the interval decides how much time the plan buys</para>
        /// </summary>
        public static BillingInterval? IntervalOf(string productId) => productId switch
        {
            Monthly => BillingInterval.Monthly,
            Yearly => BillingInterval.Yearly,
            _ => null
        };
    }

    /// <summary>
    /// what the app posts after a store sheet returns a purchase <br/>
    ///
    /// it carries the token, never the state - state is re-derived from the store
    /// so a forged body buys nothing
    /// </summary>
    public record StorePurchaseRequest(string Store, string ProductId, string Token);

    /// <summary>
    /// a subscription as a store console reports it
    /// <para>we keep our own copy so the account never needs a live billing call to answer "what do you pay for"</para>
    /// </summary>
    public record StoreSubscriptionState(
        string Store,
        string OriginalId,
        string ProductId,
        SubscriptionStatus Status,
        DateTime? ExpiresAt,
        DateTime? PaidUntil,
        bool AutoRenew,
        string Environment,
        BillingInterval? Interval = null,
        long? Amount = null,
        string? Currency = null,
        string? Replaces = null);

    /// <summary>GET /api/billing/subscribe: where the button sends the browser</summary>
    public record BillingRedirect(string Url);
}
