using System.Net.Http.Json;
using Raltalix.Core.Api;

namespace Raltalix.Client;

/// <summary>
/// Creating an account and asking for a password reset, before there is anyone to be signed in as.
/// It only talks to the server: nothing to store and nothing to protect on this machine, and going
/// through <see cref="AuthSession"/> would mean touching a session that has nothing to do with this.
/// </summary>
public sealed class AccountSignup
{
    /// <summary>
    /// The base address is expected to be set on this client, since every path here is relative.
    /// </summary>
    private readonly HttpClient _http;
    public AccountSignup(HttpClient http) => _http = http;

    public Task RegisterAsync(string name, string email, string password)
        => PostAsync("v1/auth/register", new RegisterRequest(name, email, password));

    public Task ForgotPasswordAsync(string email)
        => PostAsync("v1/auth/forgot-password", new ForgotPasswordRequest(email));

    /// <summary>
    /// The sign-in options the server offers. Asked for before signing in, so the window
    /// can decide whether to show a social-login button at all instead of assuming one is there.
    /// </summary>
    public async Task<List<string>> GetProvidersAsync()
    {
        // Network failures, timeouts and an unreadable body all surface as "server unavailable",
        // so the window can fall back to password-only sign-in instead of crashing.
        try
        {
            return await _http.GetFromJsonAsync<List<string>>("v1/auth/providers", ApiJson.Options)
                   ?? new List<string>();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            throw new ServerUnavailableException(ex);
        }
    }

    private async Task PostAsync(string path, object body)
    {
        HttpResponseMessage response;
        // Only the send is wrapped; an error status is turned into a message below, not reported
        // as being offline.
        try { response = await _http.PostAsJsonAsync(path, body, ApiJson.Options); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        { throw new ServerUnavailableException(ex); }

        // The response is disposed whether or not it succeeded; nothing is read from a successful
        // one.
        using (response)
        {
            if (!response.IsSuccessStatusCode)
                throw await ApiClient.ToExceptionAsync(response);
        }
    }
}
