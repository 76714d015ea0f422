using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Client;

/// <summary>
/// The signed-in person's own account, over the API: language and profile,
/// their plan and billing, and the calendar feed.
/// </summary>
public sealed class HttpAccount(ApiClient api)
{
    /// <summary>
    /// Returns null if the server sends no body.
    /// </summary>
    public Task<MeResponse?> GetMeAsync() => api.GetAsync<MeResponse>("me");

    public Task SetLanguageAsync(string language)
        => api.PutAsync("me/language", new LanguageRequest(language));

    /// <summary>Raltalix Cloud: have they linked a calendar subscription?</summary>
    public async Task<bool> HasCalendarFeedAsync()
        => (await api.GetAsync<CalendarFeedStatus>("me/calendar-feed"))!.Enabled;

    /// <summary>Raltalix Cloud: make (or replace) the calendar feed link.</summary>
    public async Task<string> CreateCalendarFeedAsync()
        => (await api.PostAsync<CalendarFeedLink>("me/calendar-feed"))!.Url;

    public Task DeleteCalendarFeedAsync() => api.DeleteAsync("me/calendar-feed");

    public Task<UserProfile?> GetProfileAsync() => api.GetAsync<UserProfile>("me/profile");

    /// <summary>This account's plan and the features it may switch on.</summary>
    public Task<PlanStatus?> GetPlanAsync() => api.GetAsync<PlanStatus>("me/plan");

    /// <summary>What the subscription costs and how to change it here.</summary>
    public async Task<BillingStatus> GetBillingAsync()
        => (await api.GetAsync<BillingStatus>("me/billing"))!;

    /// <summary>
    /// The Url must be absolute or the Uri constructor throws.
    /// </summary>
    public async Task<Uri> CheckoutAsync(CheckoutRequest request)
        => new Uri((await api.PostAsync<BillingRedirect>("billing/checkout", request))!.Url);

    /// <summary>
    /// Same rule: the portal Url must parse as an absolute Uri.
    /// </summary>
    public async Task<Uri> BillingPortalAsync()
        => new Uri((await api.PostAsync<BillingRedirect>("billing/portal"))!.Url);

    public Task UpdateNameAsync(string name)
        => api.PutAsync("me/profile", new UpdateProfileRequest(name));

    public Task SendFeedbackAsync(FeedbackRequest request)
        => api.PostAsync("me/feedback", request);

    /// <summary>
    /// The current password is sent along with the request.
    /// </summary>
    public Task RequestEmailChangeAsync(string newEmail, string currentPassword)
        => api.PostAsync("me/email", new ChangeEmailRequest(newEmail, currentPassword));

    /// <summary>Verify the current password, then set the new one.</summary>
    public Task ChangePasswordAsync(string currentPassword, string newPassword)
        => api.PostAsync("account/password", new ChangePasswordRequest(currentPassword, newPassword));

    /// <summary>
    /// Both password and email are sent.
    /// </summary>
    public Task DeleteAccountAsync(string password, string email)
        => api.PostAsync("me/delete", new DeleteAccountRequest(password, email));

    /// <summary>
    /// Returns null when there is no photo, as GetBytesOrNullAsync does.
    /// </summary>
    public Task<byte[]?> GetPhotoAsync() => api.GetBytesOrNullAsync("me/photo");

    /// <summary>
    /// The content type is passed with the raw image bytes.
    /// </summary>
    public Task SetPhotoAsync(byte[] image, string contentType)
        => api.PutBytesAsync("me/photo", image, contentType);

    public Task DeletePhotoAsync() => api.DeleteAsync("me/photo");
}
