/*
 * Stand-in for the app's API server: what the signed-in person connects to their account. API
 * tokens (shown whole only in the reply that creates them), the apps connected through
 * connect/authorize, the assistant's use this month (PlanService) and the calendar feed link. The
 * API and the calendar feed stay paid-plan features (PlanService), so on the free plan creating a
 * token or a feed link is refused with 402. The feed itself is not served by the stand-in.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public static class Connections
{
    public static void MapConnections(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("me/api-tokens", (IApiTokenRepository tokens, ICurrentUserContext current) => tokens.GetAllAsync(current.UserId));
        v1.MapPost("me/api-tokens", CreateTokenAsync);
        v1.MapDelete("me/api-tokens/{tokenId:guid}", async (Guid tokenId, IApiTokenRepository tokens, ICurrentUserContext current) =>
        {
            if (!await tokens.DeleteAsync(current.UserId, tokenId))
                throw new NotFoundException(L.T("Não encontrado."));
        });

        v1.MapGet("me/connected-apps", (Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
                return store.AppGrants.Where(g => g.UserId == current.UserId).OrderBy(g => g.ConnectedAt)
                    .Select(g => new ConnectedAppInfo(g.Id, g.ClientId, g.ConnectedAt)).ToList();
        });
        v1.MapDelete("me/connected-apps/{authorizationId}", (string authorizationId, Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
                if (store.AppGrants.RemoveAll(g => g.Id == authorizationId && g.UserId == current.UserId) == 0)
                    throw new NotFoundException(L.T("Não encontrado."));
        });

        v1.MapGet("me/assistant-usage", (PlanService plans) => plans.AssistantUsageAsync());

        v1.MapGet("me/calendar-feed", async (ICalendarFeedRepository feeds, ICurrentUserContext current) =>
            new CalendarFeedStatus(await feeds.ExistsAsync(current.UserId)));
        v1.MapPost("me/calendar-feed", async (ICalendarFeedRepository feeds, PlanService plans, ICurrentUserContext current, HttpRequest request) =>
        {
            await plans.RequireCalendarFeedAsync();
            var token = Store.NewToken();
            await feeds.SetAsync(current.UserId, ApiTokens.Hash(token));
            return new CalendarFeedLink($"{request.Scheme}://{request.Host}/calendar/{token}.ics");
        });
        v1.MapDelete("me/calendar-feed", (ICalendarFeedRepository feeds, ICurrentUserContext current) => feeds.DeleteAsync(current.UserId));
    }

    private static async Task<CreatedApiToken> CreateTokenAsync(CreateApiTokenRequest body, IApiTokenRepository tokens, PlanService plans,
        ICurrentUserContext current, IClock clock)
    {
        await plans.RequireApiAsync();
        if (string.IsNullOrWhiteSpace(body.Name) || body.Name.Trim().Length > ApiTokens.MaxNameLength)
            throw new DomainException(L.T("Dê ao token um nome de até {0} caracteres.", ApiTokens.MaxNameLength));
        if (body.ExpiresInDays is < 1 or > ApiTokens.MaxExpiresInDays)
            throw new DomainException(L.T("A validade vai de 1 a {0} dias.", ApiTokens.MaxExpiresInDays));
        if (await tokens.CountAsync(current.UserId) >= ApiTokens.MaxPerUser)
            throw new DomainException(L.T("Você já tem {0} tokens. Revogue um para criar outro.", ApiTokens.MaxPerUser));
        var token = ApiTokens.NewToken();
        var now = clock.UtcNow;
        var info = new ApiTokenInfo(Guid.NewGuid(), body.Name.Trim(), ApiTokens.Prefix(token), body.Access, now,
            body.ExpiresInDays is { } days ? now.AddDays(days) : null, null);
        await tokens.AddAsync(current.UserId, info, ApiTokens.Hash(token));
        return new CreatedApiToken(token, info);
    }
}
