/*
 * Holds the signed-in state: a refresh token kept both in memory and in the ITokenStore, and an
 * access token with its expiry kept only in memory. Every way in (password, provider code or
 * stored refresh token) ends in RequestTokensAsync, which posts a form to connect/token and then
 * either saves the new pair or turns the refusal into an exception. ApiClient pulls tokens through
 * GetAccessTokenAsync and, after a 401, through RenewAccessTokenAsync. Renewals are serialized by
 * a semaphore. When the server refuses a refresh, End clears everything and raises Ended for the
 * screen.
 */
using System.Buffers.Text;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using Raltalix.Core;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;




namespace Raltalix.Client;




/// <summary>
/// Quem segura a sessão: entrar (e-mail e senha, ou pelo navegador do sistema), o par de tokens, a guarda do token
/// longo e o sair.
/// </summary>
public sealed class AuthSession

{
    HttpClient http;
    ITokenStore store;
    string clientId;
    /// <summary>
    /// Sent with the password grant and in the authorize URL, but not with a refresh or a code
    /// exchange; offline_access is the OpenID Connect scope that asks for a refresh token.
    /// </summary>
    const string Scopes = "openid profile email offline_access";

    /// <summary>Renovação por vez. Dois chamadores dirigindo o mesmo refresh token ao mesmo tempo derrubariam um.</summary>
    readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Null until the first successful token response, and null again after Clear; a null value
    /// forces the next GetAccessTokenAsync to renew.
    /// </summary>
    string? _accessToken;
    DateTimeOffset _accessTokenExpiresAt;

    /// <summary>
    /// IsSignedIn depends on this field alone, and every successful token response replaces it and
    /// saves it to the store.
    /// </summary>
    string? _refreshToken;




    public AuthSession ( HttpClient http, ITokenStore store, string clientId )
    {
        this.http = http;
        this.store = store;
        this.clientId = clientId;
    }




    string ClientId => clientId;

    /// <summary>Há token longo nesta sessão.</summary>
    public bool IsSignedIn => _refreshToken is not null;


    /// <summary>Sessão encerrada sem a pessoa pedir: o token longo não valia mais. A tela traz o login de volta.</summary>
    public event EventHandler? Ended;




    /// <summary>
    /// Reabre a sessão guardada, se houver: a renovação é a prova de que o token longo valeu.
    /// </summary>
    public async Task<bool> TryResumeAsync ()
    {
        _refreshToken = store.Load ();

        if ( _refreshToken is null )
            return false;

        // A network failure is not caught here and reaches the caller as
        // ServerUnavailableException, with the loaded refresh token still held.
        try
        {
            // notifyIfEnded is false, so a stale stored token at startup ends quietly with false
            // instead of raising Ended.
            await RenewAsync ( notifyIfEnded: false );

            return true;
        }
        catch ( SessionExpiredException )
        {
            // O token guardado não vale mais; a guarda já foi limpa.
            return false;
        }
    }




    /// <summary>
    /// Reabre a sessão guardada <i>se houver token guardado</i>, sem tentar renovar.
    /// </summary>
    public bool ResumeOffline ()
    {
        // No request is made, so the first GetAccessTokenAsync after this sends the renewal.
        _refreshToken = store.Load ();

        return _refreshToken is not null;
    }




    /// <summary>Entra com e-mail e senha.</summary>
    public Task SignInAsync ( string email, string password ) =>
        RequestTokensAsync ( new Dictionary<string, string>
        {
            ["grant_type"] = "password",
            ["client_id"] = ClientId,
            ["username"] = email.Trim (),
            ["password"] = password,
            ["scope"] = Scopes,
        }, notifyIfEnded: false, signingIn: true );




    /// <summary>Entra por um provedor externo, pelo navegador do sistema.</summary>
    public async Task SignInWithProviderAsync ( string provider, ILoginBrowser browser, CancellationToken cancellationToken )
    {
        ProviderSignIn? signIn = null;

        // The browser passes in the redirect URI it will listen on, so the state and the authorize
        // URL are built inside this delegate with that exact URI. Item2 of the result is the
        // callback query, which goes to the completion step.
        var callback = ( await browser.SignInAsync ( redirect =>
        {
            signIn = BeginProviderSignIn ( provider, redirect );

            return signIn.AuthorizeUrl;
        }, cancellationToken ) ).Item2;

        await CompleteProviderSignInAsync ( signIn!, callback );
    }




    /// <summary>
    /// Monta a entrada pelo provedor externo: o <c>state</c>, o verificador do PKCE e a URL de autorização. O trilho
    /// de retorno entra por quem chama.
    /// </summary>
    public ProviderSignIn BeginProviderSignIn ( string provider, string redirectUri )
    {
        // 32 random bytes give a 43-character verifier. The challenge sent now is the base64url
        // SHA-256 of the verifier, and the verifier itself goes out only in the code exchange.
        var verifier = Base64Url.EncodeToString ( RandomNumberGenerator.GetBytes ( 32 ) );

        var challenge = Base64Url.EncodeToString ( SHA256.HashData ( Encoding.ASCII.GetBytes ( verifier ) ) );

        var state = Base64Url.EncodeToString ( RandomNumberGenerator.GetBytes ( 16 ) );

        // Only the values are escaped, and the keys are joined as written, so a redirect URI with
        // ':' and '/' arrives percent-encoded.
        var authorizeUrl = new Uri ( http.BaseAddress!,
            "connect/authorize?" + string.Join ( '&', new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["response_type"] = "code",
                ["redirect_uri"] = redirectUri,
                ["scope"] = Scopes,
                ["code_challenge"] = challenge,
                ["code_challenge_method"] = "S256",
                ["state"] = state,

                ["provider"] = provider,
                ["platform"] = ClientPlatform.Current,
            }
            .Concat ( InstallOrigin.Parameters () )
            .Select ( static p => p.Key + "=" + Uri.EscapeDataString ( p.Value ) ) ) );

        return new ProviderSignIn ( redirectUri, state, verifier, authorizeUrl );
    }




    /// <summary>Termina a entrada pelo provedor: confere o <c>state</c> e troca o código pelos tokens.</summary>
    public async Task CompleteProviderSignInAsync ( ProviderSignIn signIn, IReadOnlyDictionary<string, string> callback )
    {
        // O state que voltou tem de ser o que saiu.
        if ( callback.GetValueOrDefault ( "state" ) != signIn.State )
            throw new DomainException ( L.T ( "A resposta do login não confere. Tente entrar de novo." ) );

        // Runs only after the state matched. An error reply shows the provider's description, or
        // else the error code inside the fallback text.
        if ( callback.TryGetValue ( "error", out var error ) )
            throw new DomainException ( callback.GetValueOrDefault ( "error_description" ) ?? L.T ( "O login não foi concluído ({0}).", error ) );

        if ( !callback.TryGetValue ( "code", out var code ) )
            throw new DomainException ( L.T ( "O login não foi concluído. Tente de novo." ) );

        // The redirect URI must equal the one in the authorize URL, and the verifier proves this
        // client began the flow.
        await RequestTokensAsync ( new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["client_id"] = ClientId,
            ["code"] = code,
            ["redirect_uri"] = signIn.RedirectUri,
            ["code_verifier"] = signIn.Verifier,
        }, notifyIfEnded: false, signingIn: true );
    }




    /// <summary>
    /// Token de acesso válido agora, renovando com folga antes de vencer.
    /// O <see cref="ApiClient"/> pede este a cada pedido.
    /// </summary>
    public async Task<string> GetAccessTokenAsync ()
    {
        // Read once into a local, so the check and the return use the same value even if a renewal
        // replaces the field meanwhile.
        var current = _accessToken;

        // Example: a token expiring at 10:00:00 is returned until 09:59:00 and renewed from then
        // on.
        if ( current is not null && _accessTokenExpiresAt - RenewBefore > DateTimeOffset.UtcNow )
            return current;

        return await RenewAccessTokenAsync ();
    }




    /// <summary>Renova mesmo que o access token ainda não tenha vencido, como depois de um 401.</summary>
    public Task<string> RenewAccessTokenAsync () => RenewAsync ( notifyIfEnded: true );




    async Task<string> RenewAsync ( bool notifyIfEnded )
    {
        // Captured before waiting on the gate. Example: A and B both see R1; A renews and stores
        // R2; B then enters, sees R2 differ from R1, and returns A's access token without sending
        // R1 again.
        var refreshTokenSeen = _refreshToken;

        await _gate.WaitAsync ();

        try
        {
            if ( _refreshToken != refreshTokenSeen && _accessToken is not null )
                return _accessToken;

            // Reached after Clear or End, or when no token was ever loaded.
            if ( _refreshToken is null )
                throw new SessionExpiredException ();

            await RequestTokensAsync ( new Dictionary<string, string>

            {
                ["grant_type"] = "refresh_token",
                ["client_id"] = ClientId,
                ["refresh_token"] = _refreshToken,
            }, notifyIfEnded );

            // RequestTokensAsync returns only after assigning _accessToken, and every failure
            // throws out of it.
            return _accessToken!;
        }
        finally
        {
            _gate.Release ();
        }
    }




    /// <summary>
    /// Sai da sessão: esvazia a guarda e revoga o token longo no servidor. Falha de rede no revoke não impede a
    /// saída local.
    /// </summary>
    public async Task SignOutAsync ()
    {
        // Captured before Clear, which nulls the field. Clearing before the revoke makes the local
        // sign-out happen even if the request fails.
        var refreshToken = _refreshToken;

        Clear ();

        if ( refreshToken is null )
            return;

        try
        {
            // The reply is disposed unread, so the local sign-out stands even if the server
            // refuses the revoke.
            using var response = await http.PostAsync ( "connect/revoke", new FormUrlEncodedContent ( new Dictionary<string, string>
            {
                ["client_id"] = ClientId,
                ["token"] = refreshToken,
                ["token_type_hint"] = "refresh_token",
            } ) );
        }
        catch ( HttpRequestException )
        {
            // A sessão local já foi limpa; sem rede, o token fica sem revogar.
        }
    }




    /// <summary>Sessão encerrada não pedida pela pessoa (a API rejeitou o token longo): descarta tudo e avisa a tela.</summary>
    internal void End ( bool notify = true )
    {
        // Read before Clear, so Ended fires only when a refresh token was held; ending a session
        // that is already cleared raises nothing.
        var wasSignedIn = IsSignedIn;

        Clear ();

        if ( wasSignedIn && notify )
            Ended?.Invoke ( this, EventArgs.Empty );
    }




    void Clear ()
    {
        _accessToken = null;
        _refreshToken = null;

        // Also wipes the stored token, so a later TryResumeAsync or ResumeOffline finds nothing.
        store.Clear ();
    }




    /// <summary>
    /// notifyIfEnded decides whether a refused refresh raises Ended, and signingIn turns
    /// invalid_grant into a credentials message instead of ending the session.
    /// </summary>
    async Task RequestTokensAsync ( Dictionary<string, string> form, bool notifyIfEnded, bool signingIn = false )
    {
        HttpResponseMessage response;

        try
        {
            response = await http.PostAsync ( "connect/token", new FormUrlEncodedContent ( form ) );
        }
        catch ( Exception ex ) when ( ex is HttpRequestException or TaskCanceledException )
        {
            throw new ServerUnavailableException ( ex );
        }

        using ( response )
        {
            var json = await ReadJsonAsync ( response );

            // Only a 400 with invalid_grant counts as a refusal of the grant itself; every other
            // failure is reported below as server trouble.
            if ( response.StatusCode == HttpStatusCode.BadRequest && json is { ValueKind: JsonValueKind.Object } body && body.TryGetProperty ( "error", out var error ) && error.GetString () == "invalid_grant" )
            {
                // invalid_grant no pedido de token é: credencial ruim na entrada; token guardado que não vale mais na renovação.
                if ( signingIn )
                {
                    throw new DomainException ( json!.Value.TryGetProperty ( "error_description", out var description ) ? description.GetString () ?? L.T ( "Não foi possível entrar." ) : L.T ( "Não foi possível entrar." ) );
                }

                // This also removes the stored token, so a dead refresh token is not tried again
                // on the next start.
                End ( notifyIfEnded );

                throw new SessionExpiredException ();
            }

            // A success with an unreadable body is treated like a server failure.
            if ( !response.IsSuccessStatusCode || json is null )
                throw new ServerUnavailableException ( L.T ( "O servidor recusou o login. Tente de novo mais tarde." ) )
                { ServerDown = ServerUnavailableException.IsServerDown ( response.StatusCode ) };

            // A refresh answered after the session was cleared or replaced is dropped.
            if ( form.TryGetValue ( "refresh_token", out var sent ) && sent != _refreshToken )
                throw new SessionExpiredException ();

            var tokens = json.Value;

            _accessToken = tokens.GetProperty ( "access_token" ).GetString ();
            // Example: expires_in 3600 received at 12:00 UTC stores 13:00, and renewal starts at
            // 12:59.
            _accessTokenExpiresAt = DateTimeOffset.UtcNow.AddSeconds ( tokens.GetProperty ( "expires_in" ).GetInt32 () );
            _refreshToken = tokens.GetProperty ( "refresh_token" ).GetString ();

            // Only the refresh token is persisted; after a restart the access token is fetched
            // again.
            store.Save ( _refreshToken! );
        }
    }

    /// <summary>Renovar faltando menos que isto no relógio: folga para o pedido chegar antes do vencimento.</summary>
    static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes ( 1 );




    /// <summary>
    /// An empty or non-JSON body gives null, and the callers treat that as a failed reply.
    /// </summary>
    static async Task<JsonElement?> ReadJsonAsync ( HttpResponseMessage response )
    {
        try
        {
            return await response.Content.ReadFromJsonAsync<JsonElement> ();
        }
        catch ( Exception ex ) when ( ex is JsonException or NotSupportedException )
        {
            return null;
        }
    }
}




/// <summary>
/// Uma entrada pelo provedor em andamento: o trilho de retorno, o <c>state</c>, o verificador do PKCE e a URL de
/// autorização.
/// </summary>
public sealed record ProviderSignIn ( string RedirectUri, string State, string Verifier, Uri AuthorizeUrl );
