/*
 * Stand-in for the app's API server: the signed-in person's own account routes that the profile
 * and the plan read; the role in me is the one held in the person's workspace (Admin in a company
 * they administer). The plan status comes from Core's PlanService on the free plan. There is no
 * billing here: the status says unpaid and nothing can be subscribed to, so checkout, the portal
 * and a store purchase are all refused.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public static class Account
{
    public static void MapAccount(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("me", async (IUserRepository users, ICurrentUserContext current, Store store) =>
        {
            var user = (await users.GetByIdAsync(current.UserId))!;
            lock (store.Gate)
                return new MeResponse(user.Id, user.Name, user.Email, user.TenantId, store.RoleOf(user.Id).ToString(), user.PersonalBoardName);
        });

        v1.MapPut("me/language", (LanguageRequest body, IUserRepository users, ICurrentUserContext current) =>
            users.SetLanguageAsync(current.UserId, L.Resolve(body.Language)));

        v1.MapGet("me/profile", async (IUserRepository users, ICurrentUserContext current, Store store) =>
        {
            var user = (await users.GetByIdAsync(current.UserId))!;
            lock (store.Gate)
                return new UserProfile(user.Id, user.Name, user.Email, user.Language, store.Photos.GetValueOrDefault(user.Id)?.UpdatedAt);
        });

        v1.MapPut("me/profile", (UpdateProfileRequest body, Store store, ICurrentUserContext current) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name))
                throw new DomainException(L.T("Informe seu nome."));
            lock (store.Gate)
                store.User(current.UserId)!.Name = body.Name.Trim();
        });

        v1.MapGet("me/plan", (PlanService plans) => plans.CurrentAsync());

        v1.MapGet("me/billing", () => new BillingStatus(
            Enabled: false, IsPayer: false, Plan: PaidPlan.Pessoal, Status: SubscriptionStatus.None, CancelAtPeriodEnd: false,
            TrialAvailable: false, TrialDays: 0, CanSubscribe: false, CanManage: false));

        v1.MapPost("billing/checkout", (CheckoutRequest body) => NoBilling());
        v1.MapPost("billing/store", (StorePurchaseRequest body) => NoBilling());
        v1.MapPost("billing/portal", () => NoBilling());
    }

    private static IResult NoBilling() => throw new DomainException(L.T("A assinatura não está disponível neste servidor."));
}
