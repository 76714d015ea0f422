using System.Buffers.Text;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;

namespace Raltalix.Client;

public sealed partial class AuthSession
{
    /// <summary>
    /// offline_access is what makes the server issue a refresh token; without it there would be
    /// nothing to persist between runs.
    /// </summary>
    private const string Scopes = "openid profile email offline_access";

    /// <summary>
    /// signingIn makes a rejected password a plain error message instead of ending the session.
    /// </summary>
    public Task SignInAsync(string email, string password) => RequestTokensAsync(
        new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["client_id"] = ClientId,
            ["username"] = email.Trim(),
            ["password"] = password,
            ["scope"] = Scopes,
        },
        notifyIfEnded: false,
        signingIn: true);

    /// <summary>
    /// The third-party sign-in: built once (verifier, state, the redirect address), kept until the
    /// redirect comes back, then handed to <see cref="CompleteProviderSignInAsync"/>. The PKCE pair
    /// is the part that means anything - the code arrives through a browser tab that is not ours, so
    /// only the holder of the verifier can spend it - which is why the whole value has to stay in
    /// memory between the two moves rather than being re-derived.
    /// </summary>
    public async Task SignInWithProviderAsync(
        string provider, ILoginBrowser browser, CancellationToken cancellationToken)
    {
        ProviderSignIn? signIn = null;

        // The browser supplies the redirect address, so the sign-in state can only be built inside
        // this callback; the captured value is read once the browser returns.
        IReadOnlyDictionary<string, string> callback = (await browser.SignInAsync(
            redirect => (signIn = BeginProviderSignIn(provider, redirect)).AuthorizeUrl,
            cancellationToken)).Item2;

        // signIn is set by then, because the browser has to call the factory to obtain the URL it
        // opens.
        await CompleteProviderSignInAsync(signIn!, callback);
    }

    public ProviderSignIn BeginProviderSignIn(string provider, string redirectUri)
    {
        // PKCE with S256: only whoever holds the verifier can spend the code that comes back.
        string verifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        // Hashing the verifier's ASCII text is what S256 requires; the server repeats this hash
        // when the verifier is presented.
        string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        // The state ties the callback to this attempt, so a redirect from another attempt is
        // refused.
        string state = Base64Url(RandomNumberGenerator.GetBytes(16));

        var parameters = new Dictionary<string, string>
        {
            ["client_id"] = ClientId,
            ["response_type"] = "code",
            ["redirect_uri"] = redirectUri,
            ["scope"] = Scopes,
            ["code_challenge"] = challenge,
            ["code_challenge_method"] = "S256",
            ["state"] = state,
            ["provider"] = provider,
        };

        var query = string.Join('&', parameters.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}"));

        // The authorize endpoint sits at the server root, not under "v1/", and the base address
        // must be set or this throws.
        return new ProviderSignIn(redirectUri, state, verifier, new Uri(_http.BaseAddress!, "connect/authorize?" + query));
    }

    public async Task CompleteProviderSignInAsync(
        ProviderSignIn signIn, IReadOnlyDictionary<string, string> callback)
    {
        // This check comes before the error and code are read, so a mismatched callback is never
        // trusted for either.
        if (callback.GetValueOrDefault("state") != signIn.State)
            throw new DomainException(L.T("A resposta do login não confere. Tente entrar de novo."));

        if (callback.TryGetValue("error", out string? error))
            throw new DomainException(
                callback.GetValueOrDefault("error_description")
                ?? L.T("O login não foi concluído ({0}).", error));

        if (!callback.TryGetValue("code", out string? code))
            throw new DomainException(L.T("O login não foi concluído. Tente de novo."));

        await RequestTokensAsync(
            new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["client_id"] = ClientId,
                ["code"] = code,
                ["redirect_uri"] = signIn.RedirectUri,
                ["code_verifier"] = signIn.Verifier,
            },
            notifyIfEnded: false,
            signingIn: true);
    }

    private static string Base64Url(byte[] bytes) => System.Buffers.Text.Base64Url.EncodeToString(bytes);
}

/// <summary>The PKCE pair and state of one third-party sign-in, kept between the two moves.</summary>
public sealed record ProviderSignIn(
    string RedirectUri, string State, string Verifier, Uri AuthorizeUrl);
