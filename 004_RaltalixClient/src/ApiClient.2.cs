using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;

namespace Raltalix.Client;

/// <summary>
/// The single place the desktop app talks to the server. Every call goes out through here with the
/// current token on it. A 401 always means one thing: renew the token and try again once; if that
/// fails too, the session is over.
/// </summary>
public sealed class ApiClient
{
    /// <summary>
    /// Asked on every request and sent along as a header when it answers something - never stored.
    /// </summary>
    public Func<string?>? LiveOrigin { get; set; }

    private readonly HttpClient _http;
    private readonly AuthSession _session;

    public ApiClient(HttpClient http, AuthSession session)
    {
        _http = http;
        _session = session;
    }

    public async Task<T> GetAsync<T>(string path)
        => await ReadAsync<T>(await SendAsync(HttpMethod.Get, path, null));

    public async Task<T> PostAsync<T>(string path, object? body = null)
        => await ReadAsync<T>(await SendAsync(HttpMethod.Post, path, body));

    public async Task PostAsync(string path, object? body = null)
        => (await SendAsync(HttpMethod.Post, path, body)).Dispose();

    public async Task PutAsync(string path, object body)
        => (await SendAsync(HttpMethod.Put, path, body)).Dispose();

    public async Task DeleteAsync(string path)
        => (await SendAsync(HttpMethod.Delete, path, null)).Dispose();

    /// <summary>A GET of raw bytes that answers nothing (null) when the server has nothing of that name.</summary>
    public async Task<byte[]?> GetBytesOrNullAsync(string path)
    {
        // Null here means the server answered 404; every other failure has already thrown inside
        // SendAsync.
        HttpResponseMessage? response = await SendAsync(HttpMethod.Get, path, null, notFoundIsNull: true);
        try { return response is null ? null : await response.Content.ReadAsByteArrayAsync(); }
        finally { response?.Dispose(); }
    }

    public async Task PutBytesAsync(string path, byte[] content, string contentType)
        => (await SendAsync(HttpMethod.Put, path, new BinaryBody(content, contentType))).Dispose();

    private Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body)
        => SendAsync(method, path, body, notFoundIsNull: false);

    private async Task<HttpResponseMessage> SendAsync(
        HttpMethod method, string path, object? body, bool notFoundIsNull)
    {
        // The token is fetched per call, so a renewal done by another request is picked up without
        // any coordination here.
        HttpResponseMessage response = await SendOnceAsync(method, path, body, await _session.GetAccessTokenAsync());

        // One renewal, one retry. Two 401s in a row means the grant is gone and the only honest
        // response is to make the operator sign in again rather than spin.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // The first response is disposed before retrying so its connection goes back to the
            // pool.
            response.Dispose();
            // RenewAccessTokenAsync may itself throw SessionExpiredException when the refresh
            // token is rejected; that case never reaches the second send.
            response = await SendOnceAsync(method, path, body, await _session.RenewAccessTokenAsync());

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                // End() clears the stored refresh token and raises Ended, so the window can return
                // to sign-in.
                _session.End();
                throw new SessionExpiredException();
            }
        }

        // Only a "read" may turn 404 into "nothing there": that is how a caller tells "unset" apart from failure.
        if (notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound)
        {
            response.Dispose();
            // The non-generic signature promises a response; callers passing notFoundIsNull must
            // check for null, as GetBytesOrNullAsync does.
            return null!;
        }

        // The response is disposed after its body has been read for the error detail, even though
        // an exception is thrown.
        if (!response.IsSuccessStatusCode)
            using (response)
                throw await ToExceptionAsync(response);

        return response;
    }

    private async Task<HttpResponseMessage> SendOnceAsync(
        HttpMethod method, string path, object? body, string accessToken)
    {
        // Paths are given without the version prefix; "files/x" goes to "v1/files/x" relative to
        // the client's base address.
        using var request = new HttpRequestMessage(method, "v1/" + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        // Asked again with every request, deliberately - it is never cached here.
        string? origin = LiveOrigin?.Invoke();
        // Null means no live connection; the header is then left off entirely rather than sent
        // empty.
        if (origin is not null)
            request.Headers.Add("X-Live-Connection", origin);

        // The content is rebuilt on each send because a retry after 401 needs a fresh request
        // message.
        request.Content = body switch
        {
            null => null,
            BinaryBody b => new ByteArrayContent(b.Content)
            {
                Headers = { ContentType = new MediaTypeHeaderValue(b.ContentType) },
            },
            _ => JsonContent.Create(body, body.GetType(), options: ApiJson.Options),
        };

        // Timeouts show up as TaskCanceledException and are reported the same way as an
        // unreachable server.
        try { return await _http.SendAsync(request); }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        { throw new ServerUnavailableException(ex); }
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        using (response)
            return (await response.Content.ReadFromJsonAsync<T>(ApiJson.Options))!;
    }

    internal static async Task<Exception> ToExceptionAsync(HttpResponseMessage response)
    {
        string? detail = await ReadDetailAsync(response);

        // A "detail" from the server wins over the local fallback text, except for 429, which
        // always uses the local wait message.
        return response.StatusCode switch
        {
            HttpStatusCode.UnprocessableEntity => new DomainException(detail ?? L.T("Operação inválida.")),
            HttpStatusCode.Conflict => new ConflictException(detail ?? L.T("Outra pessoa alterou isto enquanto você editava.")),
            HttpStatusCode.NotFound => new DomainException(detail ?? L.T("Não encontrado.")),
            HttpStatusCode.Forbidden => new UnauthorizedAccessException(detail ?? L.T("Você não tem permissão para isso.")),
            HttpStatusCode.TooManyRequests => new DomainException(L.T("Muitas tentativas. Espere um minuto e tente de novo.")),
            HttpStatusCode.PaymentRequired => new PlanLimitException(
                detail ?? (PurchaseRules.MentionsPurchase ? L.T("Disponível na assinatura.") : L.T("Não disponível no plano grátis."))),
            // 5xx is the server failing, not the request being wrong: saying "operação inválida" here
            // sent people looking for a problem in what they had typed.
            _ when (int)response.StatusCode >= 500 => new ServerUnavailableException(
                L.T("O servidor não conseguiu concluir a operação. Tente de novo."), null),
            _ => new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {detail}", null, response.StatusCode),
        };
    }

    private static async Task<string?> ReadDetailAsync(HttpResponseMessage response)
    {
        try
        {
            var problem = await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            // A JSON body that is not an object, or whose detail is not a string, ends up in the
            // catch and yields null.
            return problem.TryGetProperty("detail", out var detail) ? detail.GetString() : null;
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException or InvalidOperationException)
        { return null; }
    }

    /// <summary>Raw bytes sent with their own content type instead of as JSON.</summary>
    private sealed record BinaryBody(byte[] Content, string ContentType);
}

/// <summary>
/// The server no longer recognizes this session - open the connect window again and sign in.
/// </summary>
public class SessionExpiredException() : Exception(L.T("Sua sessão expirou. Entre de novo para continuar."));
