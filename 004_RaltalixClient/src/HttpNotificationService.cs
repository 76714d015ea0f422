/*
 * Implements INotificationService on the shared ApiClient, for the signed-in user's inbox under
 * notifications/. Pages are read newest first, limited by a count and an optional timestamp
 * cursor, in the same form as comment pages; preferences are read and saved as one whole list.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

public sealed class HttpNotificationService : INotificationService
{
    private readonly ApiClient _api;
    public HttpNotificationService(ApiClient api) { _api = api; }

    public Task<List<Notification>> GetAsync(DateTime? before = null, int limit = 50)
    {
        var q = $"notifications?limit={limit}";
        // The cursor goes as UTC in round-trip "O" format with the invariant culture, escaped.
        if (before is { } b)
            q += "&before=" + Uri.EscapeDataString(b.ToUniversalTime().ToString("O", System.Globalization.CultureInfo.InvariantCulture));
        return _api.GetAsync<List<Notification>>(q);
    }

    public async Task<int> GetUnreadCountAsync()
        => (await _api.GetAsync<CountResponse>("notifications/unread-count")).Count;

    public Task MarkReadAsync(Guid notificationId) => _api.PostAsync($"notifications/{notificationId}/read");
    public Task MarkAllReadAsync() => _api.PostAsync("notifications/read-all");
    public Task ClearAllAsync() => _api.DeleteAsync("notifications");

    public Task<List<NotificationPreference>> GetPreferencesAsync()
        => _api.GetAsync<List<NotificationPreference>>("notifications/preferences");

    public Task SavePreferencesAsync(IReadOnlyList<NotificationPreference> preferences)
        => _api.PutAsync("notifications/preferences", preferences);
}
