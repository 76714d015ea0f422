using System.Net;
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;

namespace Raltalix.Client;

/// <summary>
/// Who is signed in: the API's token endpoint and the refresh token between runs. Only the refresh
/// token is persisted; the access token exists only here, in memory.
/// </summary>
public sealed partial class AuthSession
{
    private readonly HttpClient _http;
    private readonly ITokenStore _store;
    private readonly string _clientId;

    /// <summary>
    /// A single permit serializes renewals, because each one consumes the current refresh token.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private string? _accessToken;
    private DateTimeOffset _accessTokenExpiresAt;
    private string? _refreshToken;

    public AuthSession(HttpClient http, ITokenStore store, string clientId)
    {
        _http = http;
        _store = store;
        _clientId = clientId;
    }

    private string ClientId => _clientId;

    /// <summary>
    /// Raised when a session that used to exist is no longer usable. Nothing else is cleaned up
    /// here; this is only the signal.
    /// </summary>
    public event EventHandler? Ended;

    /// <summary>
    /// Signed in means a refresh token is held; the access token may be missing, as after
    /// ResumeOffline.
    /// </summary>
    public bool IsSignedIn => _refreshToken is not null;

    /// <summary>
    /// Tries to pick up where the last run left off: reads the persisted refresh token and trades it
    /// for a fresh access token. Returns false when there is nothing to resume or the grant is no
    /// longer valid.
    ///
    /// The refresh token is replaced on every renewal, so this MUST end with a write
    /// (RequestTokensAsync persists the new one) or a restart would log the operator out again.
    /// </summary>
    public async Task<bool> TryResumeAsync()
    {
        // Loaded before renewal so RenewAsync has a token to spend; null means no earlier session.
        _refreshToken = _store.Load();
        if (_refreshToken is null)
            return false;

        try
        {
            // notifyIfEnded is false because there was no live session in this run to announce the
            // end of.
            await RenewAsync(notifyIfEnded: false);
            return true;
        }
        catch (SessionExpiredException)
        {
            // rejected or gone - RenewAsync already wiped the store
            return false;
        }
    }

    /// <summary>
    /// Picks up the signed-in session WITHOUT asking the server: only the persisted refresh token is
    /// loaded. No access token comes out of this - the next renewal, when the server is there
    /// again, produces one.
    /// </summary>
    public bool ResumeOffline()
    {
        _refreshToken = _store.Load();
        return _refreshToken is not null;
    }

    public async Task<string> GetAccessTokenAsync()
    {
        string? token = _accessToken;
        // A token within a minute of expiry counts as expired. For example, with expires_in 300 it
        // is reused for 240 seconds.
        if (token is not null && _accessTokenExpiresAt - RenewBefore > DateTimeOffset.UtcNow)
            return token;

        return await RenewAccessTokenAsync();
    }

    public Task<string> RenewAccessTokenAsync() => RenewAsync(notifyIfEnded: true);

    private async Task<string> RenewAsync(bool notifyIfEnded)
    {
        // Read before waiting on the gate; a change seen after entering means another caller
        // renewed meanwhile.
        string? refreshTokenSeen = _refreshToken;

        await _gate.WaitAsync();
        try
        {
            // Two requests that get a 401 at the same time both ask for a renewal. The second one
            // to make it through the gate finds the token already replaced and must NOT use its
            // predecessor - that value is dead the moment the first renewal commits.
            if (_refreshToken != refreshTokenSeen && _accessToken is not null)
                return _accessToken;

            if (_refreshToken is null)
                throw new SessionExpiredException();

            await RequestTokensAsync(
                new Dictionary<string, string>
                {
                    ["grant_type"] = "refresh_token",
                    ["client_id"] = ClientId,
                    ["refresh_token"] = _refreshToken,
                },
                notifyIfEnded);

            // RequestTokensAsync either set the access token or threw, so a value is present here.
            return _accessToken!;
        }
        finally { _gate.Release(); }
    }

    public async Task SignOutAsync()
    {
        // Keep a reference across Clear(): the network call is best-effort, but the in-memory
        // state must be dead immediately so a sign-out that loses its connection still signs out.
        string? refreshToken = _refreshToken;
        // The store is wiped before the network call, so losing the connection does not leave a
        // stored token behind.
        await _gate.WaitAsync();
        try
        {
            refreshToken = _refreshToken;
            Clear();
        }
        finally { _gate.Release(); }

        if (refreshToken is null)
            return;

        try
        {
            using var response = await _http.PostAsync("connect/revoke",
                new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["client_id"] = ClientId,
                    ["token"] = refreshToken,
                    ["token_type_hint"] = "refresh_token",
                }));
        }
        catch (HttpRequestException) { } // offline
    }

    /// <param name="notify">Whether to raise <see cref="Ended"/> when a signed-in session was ended.</param>
    internal void End(bool notify = true)
    {
        // Read before Clear(), which resets IsSignedIn; otherwise Ended would never fire.
        bool wasSignedIn = IsSignedIn;
        Clear();
        if (wasSignedIn && notify)
            Ended?.Invoke(this, EventArgs.Empty);
    }

    private void Clear()
    {
        _accessToken = null;
        _refreshToken = null;
        _store.Clear();
    }

    private async Task RequestTokensAsync(
        Dictionary<string, string> form, bool notifyIfEnded, bool signingIn = false)
    {
        HttpResponseMessage response;
        try { response = await _http.PostAsync("connect/token", new FormUrlEncodedContent(form)); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        { throw new ServerUnavailableException(ex); }

        using (response)
        {
            System.Text.Json.JsonElement? payload = await ReadJsonAsync(response);

            // A 400 without a string "error" property, or with a body that is not an object,
            // falls through to the refused-login report.
            if (response.StatusCode == HttpStatusCode.BadRequest
                && payload is { ValueKind: System.Text.Json.JsonValueKind.Object } body
                && body.TryGetProperty("error", out var err)
                && err.ValueKind == System.Text.Json.JsonValueKind.String
                && err.GetString() == "invalid_grant")
            {
                // A rejected refresh token is a session ending; a rejected password is the operator
                // typing something wrong, and signing them out for that would be hostile.
                if (signingIn)
                    throw new DomainException(payload.Value.TryGetProperty("error_description", out var d)
                        ? d.GetString() ?? L.T("Não foi possível entrar.")
                        : L.T("Não foi possível entrar."));

                End(notifyIfEnded);
                throw new SessionExpiredException();
            }

            if (!response.IsSuccessStatusCode || payload is null)
                throw new ServerUnavailableException(L.T("O servidor recusou o login. Tente de novo mais tarde."));

            System.Text.Json.JsonElement root = payload.Value;
            _accessToken = root.GetProperty("access_token").GetString();
            // The expiry is counted from receipt, not from issue, so network delay only shortens
            // the safety margin.
            _accessTokenExpiresAt = DateTimeOffset.UtcNow.AddSeconds(root.GetProperty("expires_in").GetInt32());
            _refreshToken = root.GetProperty("refresh_token").GetString();

            // Saved on every success, because each renewal replaces the refresh token and the old
            // one no longer works.
            _store.Save(_refreshToken!);
        }
    }

    private static async Task<System.Text.Json.JsonElement?> ReadJsonAsync(HttpResponseMessage response)
    {
        try
        {
            // An empty or non-JSON body turns into null, which is then reported as a refused
            // login.
            System.Text.Json.JsonElement element = await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            return element;
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException)
        { return null; }
    }

    /// <summary>Renew before it actually expires, so a request never spends its one retry on the renewal.</summary>
    private static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(1);
}
