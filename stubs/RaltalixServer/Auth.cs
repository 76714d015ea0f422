/*
 * Stand-in for the app's API server: a plain sign-in service. connect/token answers the password,
 * refresh_token and authorization_code grants with a one-hour access token and a refresh token
 * that is replaced on every use; a wrong password, a spent token or a code that fails its PKCE
 * check gets 400 invalid_grant. connect/authorize plays the external provider: it signs in (or
 * creates) that provider's stand-in account and goes straight back to the loopback redirect with a
 * one-time code and the same state. Registration creates the account at once, already confirmed,
 * with the default personal columns and the welcome board, and takes up the invitations sent to
 * its e-mail. Every v1 route outside v1/auth needs a live access token (401 without), or an API
 * token (frg_...) of a plan that includes the API, a read-only one for GET and HEAD only. An app
 * other than Raltalix's own that signs in with a code is one of the person's connected apps; once
 * disconnected, its refresh token no longer works. A member deactivated by their company gets no
 * tokens. Passwords are kept as salted SHA-256 hashes.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Import;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

public static class Auth
{
    public static readonly string[] Providers = ["google", "github", "microsoft", "apple"];

    private const int AccessTokenSeconds = 3600;
    internal const int MinPasswordLength = 8;

    /// <summary>The subject every provider's stand-in account is linked with.</summary>
    private const string StandInSubject = "stand-in";

    /// <summary>Puts the bearer token's person on the request, or answers 401.</summary>
    public static void UseBearer(this WebApplication app) => app.Use(async (context, next) =>
    {
        var path = context.Request.Path;
        if (path.StartsWithSegments("/v1") && !path.StartsWithSegments("/v1/auth"))
        {
            var store = context.RequestServices.GetRequiredService<Store>();
            var header = context.Request.Headers.Authorization.ToString();
            Guid? userId = null;
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                lock (store.Gate)
                    if (store.AccessTokens.TryGetValue(header[7..].Trim(), out var token)
                        && token.ExpiresAt > DateTime.UtcNow && store.User(token.UserId) is not null)
                        userId = token.UserId;
            if (userId is null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && ApiTokens.LooksLikeToken(header[7..].Trim()))
                userId = await ApiTokenUserAsync(context, header[7..].Trim());
            if (userId is not { } id)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                context.Response.Headers.WWWAuthenticate = "Bearer";
                return;
            }
            context.RequestServices.GetRequiredService<RequestUser>().UserId = id;
        }
        await next(context);
    });

    /// <summary>Whom an API token acts for: a live token, used within its access, on a plan that includes the API.</summary>
    private static async Task<Guid?> ApiTokenUserAsync(HttpContext context, string token)
    {
        var services = context.RequestServices;
        var tokens = services.GetRequiredService<IApiTokenRepository>();
        var now = services.GetRequiredService<IClock>().UtcNow;
        if (await tokens.FindOwnerAsync(ApiTokens.Hash(token), now) is not { } owner)
            return null;
        if (!ApiTokens.Allows(owner.Access, context.Request.Method))
            throw new UnauthorizedAccessException(L.T("Este token só permite leitura."));
        await services.GetRequiredService<PlanService>().RequireApiAsync(owner.TenantId);
        await tokens.TouchAsync(owner.TokenId, now);
        return owner.UserId;
    }

    public static void MapAuth(this WebApplication app)
    {
        app.MapPost("connect/token", TokenAsync);

        app.MapPost("connect/revoke", async (HttpRequest request, Store store) =>
        {
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                lock (store.Gate)
                    store.RefreshTokens.Remove(form["token"].ToString());
            }
            return Results.Ok();
        });

        app.MapGet("connect/authorize", AuthorizeAsync);

        var v1 = app.MapGroup("v1/auth");

        v1.MapGet("providers", () => Providers);

        v1.MapPost("register", async (RegisterRequest body, Store store, IImportRepository imports, IClock clock, HttpRequest request) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name))
                throw new DomainException(L.T("Informe seu nome."));
            if (body.Email?.Trim() is not { } email || !email.Contains('@'))
                throw new DomainException(L.T("Informe um e-mail válido."));
            if (body.Password is null || body.Password.Length < MinPasswordLength)
                throw new DomainException(L.T("A senha precisa de pelo menos {0} caracteres.", MinPasswordLength));
            await CreateAccountAsync(store, imports, clock, request, body.Name.Trim(), email, body.Password, provider: null);
            return Results.Ok();
        });

        // Sem e-mail de verdade: a resposta é a mesma para e-mail cadastrado ou não.
        v1.MapPost("forgot-password", (ForgotPasswordRequest body) => Results.Ok());
    }

    private static async Task<IResult> TokenAsync(HttpRequest request, Store store, IClock clock)
    {
        if (!request.HasFormContentType)
            return Results.Json(new { error = "invalid_request" }, statusCode: StatusCodes.Status400BadRequest);
        var form = await request.ReadFormAsync();
        string Value(string key) => form[key].ToString();

        lock (store.Gate)
        {
            switch (Value("grant_type"))
            {
                case "password":
                    var user = store.Users.FirstOrDefault(u => string.Equals(u.Email, Value("username").Trim(), StringComparison.OrdinalIgnoreCase));
                    return user is not null && store.Passwords.TryGetValue(user.Id, out var hash) && Matches(hash, Value("password"))
                        ? Issue(store, clock, user.Id)
                        : InvalidGrant(L.T("E-mail ou senha incorretos."));

                case "refresh_token":
                    return store.RefreshTokens.Remove(Value("refresh_token"), out var userId) && store.User(userId) is not null
                        && store.IsConnected(userId, Value("client_id"))
                        ? Issue(store, clock, userId)
                        : InvalidGrant(L.T("A sessão expirou. Entre de novo."));

                case "authorization_code":
                    return store.Codes.Remove(Value("code"), out var code)
                        && code.ExpiresAt > clock.UtcNow
                        && code.ClientId == Value("client_id")
                        && code.RedirectUri == Value("redirect_uri")
                        && Challenge(Value("code_verifier")) == code.Challenge
                        ? Issue(store, clock, code.UserId, code.ClientId)
                        : InvalidGrant(L.T("O login não foi concluído. Tente de novo."));

                default:
                    return Results.Json(new { error = "unsupported_grant_type" }, statusCode: StatusCodes.Status400BadRequest);
            }
        }
    }

    private static async Task<IResult> AuthorizeAsync(HttpRequest request, Store store, IImportRepository imports, IClock clock)
    {
        var query = request.Query;
        var redirectUri = query["redirect_uri"].ToString();
        // Only a loopback address of the app itself is ever sent back to.
        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var redirect) || redirect.Scheme != Uri.UriSchemeHttp || !redirect.IsLoopback)
            return Results.BadRequest("redirect_uri");
        var state = query["state"].ToString();
        IResult Back(Dictionary<string, string?> values) =>
            Results.Redirect(QueryHelpers.AddQueryString(redirectUri, values.Append(new("state", state))));

        var provider = query["provider"].ToString();
        if (!Providers.Contains(provider))
            return Back(new() { ["error"] = "invalid_request", ["error_description"] = L.T("Provedor de login desconhecido.") });
        if (query["response_type"] != "code" || query["code_challenge_method"] != "S256" || string.IsNullOrEmpty(query["code_challenge"]))
            return Back(new() { ["error"] = "invalid_request", ["error_description"] = L.T("O login não foi concluído. Tente de novo.") });

        User? user;
        lock (store.Gate)
            user = store.Users.FirstOrDefault(u => u.SsoProvider == provider && u.SsoSubject == StandInSubject);
        user ??= await CreateAccountAsync(store, imports, clock, request,
            char.ToUpperInvariant(provider[0]) + provider[1..], $"{provider}@stand-in.invalid", password: null, provider);

        var code = Store.NewToken();
        lock (store.Gate)
            store.Codes[code] = new AuthCode(user.Id, query["client_id"].ToString(), redirectUri, query["code_challenge"].ToString(),
                clock.UtcNow.AddMinutes(10));
        return Back(new() { ["code"] = code });
    }

    /// <summary>A new account: its own workspace, the default personal columns and the welcome board.</summary>
    private static async Task<User> CreateAccountAsync(Store store, IImportRepository imports, IClock clock, HttpRequest request,
        string name, string email, string? password, string? provider)
    {
        var now = clock.UtcNow;
        var user = new User
        {
            Id = Guid.NewGuid(), TenantId = Guid.NewGuid(), Name = name, Email = email, Language = L.Current,
            SsoProvider = provider, SsoSubject = provider is null ? null : StandInSubject, CreatedAt = now,
        };
        lock (store.Gate)
        {
            if (store.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                throw new DomainException(L.T("Já existe uma conta com este e-mail."));
            store.Tenants[user.TenantId] = new Tenant { Id = user.TenantId, Name = name, Kind = TenantKind.Personal, CreatedAt = now };
            store.Users.Add(user);
            store.TakeInvites(user, now);
            if (password is not null)
            {
                var salt = RandomNumberGenerator.GetBytes(16);
                store.Passwords[user.Id] = new PasswordHash(salt, Hash(salt, password));
            }
            var position = 0;
            foreach (var (column, isDone) in DefaultBoardTemplate.Columns)
                store.Columns.Add(new BoardColumn
                {
                    Id = Guid.NewGuid(), OwnerUserId = user.Id, Name = column, IsDone = isDone, Position = position++,
                    CreatedAt = now, UpdatedAt = now,
                });
        }
        await imports.CreateWelcomeAsync(user.Id, WelcomeBoard.Build(user.Language, $"{request.Scheme}://{request.Host}/", clock.Today));
        return Store.Copy(user);
    }

    /// <summary>Tokens for the person; an app signing in with a code becomes one of their connected apps.</summary>
    private static IResult Issue(Store store, IClock clock, Guid userId, string? clientId = null)
    {
        if (store.Deactivated.Contains(userId))
            return InvalidGrant(L.T("Esta conta foi desativada pela empresa."));
        if (clientId is not null)
            store.Connect(userId, clientId, clock.UtcNow);
        var access = Store.NewToken();
        var refresh = Store.NewToken();
        store.AccessTokens[access] = (userId, clock.UtcNow.AddSeconds(AccessTokenSeconds));
        store.RefreshTokens[refresh] = userId;
        return Results.Json(new { access_token = access, token_type = "Bearer", expires_in = AccessTokenSeconds, refresh_token = refresh });
    }

    private static IResult InvalidGrant(string description) =>
        Results.Json(new { error = "invalid_grant", error_description = description }, statusCode: StatusCodes.Status400BadRequest);

    internal static byte[] Hash(byte[] salt, string password) => SHA256.HashData([.. salt, .. Encoding.UTF8.GetBytes(password)]);

    internal static bool Matches(PasswordHash stored, string password) =>
        CryptographicOperations.FixedTimeEquals(stored.Hash, Hash(stored.Salt, password));

    /// <summary>BASE64URL(SHA256(ascii(verifier))), as the client sent it in code_challenge.</summary>
    private static string Challenge(string verifier) => Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
}
