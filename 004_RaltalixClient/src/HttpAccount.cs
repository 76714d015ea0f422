/*
 * Wraps the signed-in user's own routes on the shared ApiClient: profile, language, photo,
 * calendar feed, API tokens, connected apps, assistant usage, plan and billing, plus email,
 * password and account deletion. Most calls are a single request, and a few unwrap one field of
 * the reply, such as the feed's Enabled flag or a redirect Url. The API docs and MCP addresses are
 * built locally from the client's ServerUri and need no request.
 */
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Client;

/// <summary>
/// The signed-in account's own settings, over the server. The shape counterpart of SupabaseAccount.
/// </summary>
public sealed class HttpAccount
{
    private readonly ApiClient _api;

    public HttpAccount(ApiClient api) => _api = api;

    public Task<MeResponse> GetMeAsync() => _api.GetAsync<MeResponse>("me");

    public Task SetLanguageAsync(string language) => _api.PutAsync("me/language", new LanguageRequest(language));

    /// <summary>
    /// Only the Enabled flag of the feed status is returned.
    /// </summary>
    public async Task<bool> HasCalendarFeedAsync() => (await _api.GetAsync<CalendarFeedStatus>("me/calendar-feed")).Enabled;

    /// <summary>Enables the feed and returns its subscribe link.</summary>
    public async Task<string> CreateCalendarFeedAsync() => (await _api.PostAsync<CalendarFeedLink>("me/calendar-feed")).Url;

    public Task DeleteCalendarFeedAsync() => _api.DeleteAsync("me/calendar-feed");

    public Task<List<ApiTokenInfo>> GetApiTokensAsync() => _api.GetAsync<List<ApiTokenInfo>>("me/api-tokens");

    public Task<CreatedApiToken> CreateApiTokenAsync(CreateApiTokenRequest request)
        => _api.PostAsync<CreatedApiToken>("me/api-tokens", request);

    public Task DeleteApiTokenAsync(Guid tokenId) => _api.DeleteAsync($"me/api-tokens/{tokenId}");

    public Task<List<ConnectedAppInfo>> GetConnectedAppsAsync() => _api.GetAsync<List<ConnectedAppInfo>>("me/connected-apps");

    /// <summary>
    /// The authorization id is a string, so it is escaped to stay a single route segment.
    /// </summary>
    public Task DisconnectAppAsync(string authorizationId)
        => _api.DeleteAsync($"me/connected-apps/{Uri.EscapeDataString(authorizationId)}");

    public Task<AssistantUsage> GetAssistantUsageAsync() => _api.GetAsync<AssistantUsage>("me/assistant-usage");

    /// <summary>
    /// The relative path is resolved against ServerUri. If the base path ends in a slash, docs/api
    /// is appended after it; if not, its last segment is replaced. The value is null when ServerUri
    /// is not set.
    /// </summary>
    public Uri? ApiDocsUrl => _api.ServerUri is { } server ? new Uri(server, "docs/api") : null;

    /// <summary>What MCP clients connect to.</summary>
    public Uri? McpUrl => _api.ServerUri is { } server ? new Uri(server, "mcp") : null;

    public Task<UserProfile> GetProfileAsync() => _api.GetAsync<UserProfile>("me/profile");

    public Task<PlanStatus> GetPlanAsync() => _api.GetAsync<PlanStatus>("me/plan");

    public Task<BillingStatus> GetBillingAsync() => _api.GetAsync<BillingStatus>("me/billing");

    /// <summary>The page to subscribe on.</summary>
    public async Task<Uri> CheckoutAsync(CheckoutRequest request)
        => new((await _api.PostAsync<BillingRedirect>("billing/checkout", request)).Url);

    /// <summary>Reports a store purchase to the server and returns the resulting billing status.</summary>
    public Task<BillingStatus> ConfirmStorePurchaseAsync(StorePurchaseRequest request)
        => _api.PostAsync<BillingStatus>("billing/store", request);

    /// <summary>
    /// This works like checkout but posts no body, and the server's redirect Url is turned into a
    /// Uri in the same way.
    /// </summary>
    public async Task<Uri> BillingPortalAsync()
        => new((await _api.PostAsync<BillingRedirect>("billing/portal")).Url);

    public Task UpdateNameAsync(string name) => _api.PutAsync("me/profile", new UpdateProfileRequest(name));

    public Task SendFeedbackAsync(FeedbackRequest request) => _api.PostAsync("me/feedback", request);

    /// <summary>
    /// The current password travels in the same body as the new email.
    /// </summary>
    public Task RequestEmailChangeAsync(string newEmail, string currentPassword)
        => _api.PostAsync("me/email", new ChangeEmailRequest(newEmail, currentPassword));

    /// <summary>
    /// Unlike the other account routes, this one sits under account/ rather than me/.
    /// </summary>
    public Task ChangePasswordAsync(string currentPassword, string newPassword)
        => _api.PostAsync("account/password", new ChangePasswordRequest(currentPassword, newPassword));

    /// <summary>
    /// Both the password and the email are sent in the body.
    /// </summary>
    public Task DeleteAccountAsync(string password, string email)
        => _api.PostAsync("me/delete", new DeleteAccountRequest(password, email));

    /// <summary>
    /// Returns the raw image bytes, or null when GetBytesOrNullAsync finds no photo.
    /// </summary>
    public Task<byte[]?> GetPhotoAsync() => _api.GetBytesOrNullAsync("me/photo");

    /// <summary>
    /// The image is sent as raw bytes with the caller's content type, not as JSON.
    /// </summary>
    public Task SetPhotoAsync(byte[] image, string contentType) => _api.PutBytesAsync("me/photo", image, contentType);

    public Task DeletePhotoAsync() => _api.DeleteAsync("me/photo");
}
