/*
 * Sends authenticated requests to the versioned API. Every call goes through one SendAsync, which
 * gets a current access token from AuthSession, sends once and, on a 401, renews the token and
 * sends again. Non-success replies become typed exceptions through ToExceptionAsync, which
 * AccountSignup also uses. Typed results are read as JSON with the shared ApiJson options, and the
 * response is disposed afterwards. Calls without a result dispose the response at once.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Raltalix.Core;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;




namespace Raltalix.Client;




/// <summary>
/// Cliente da API autenticada: manda o token da sessão em cada pedido, renova-o uma vez quando a API responde 401
/// e traduz as respostas de erro em exceções.
/// </summary>
public sealed class ApiClient
{
    readonly HttpClient http;
    readonly AuthSession session;


    public ApiClient ( HttpClient http, AuthSession session )
    {
        this.http = http;
        this.session = session;
    }

    /// <summary>
    /// Origem da conexão ao vivo desta instalação, mandada no cabeçalho <c>X-Live-Connection</c> de cada pedido
    /// quando houver.
    /// </summary>
    public Func<string?>? LiveOrigin { get; set; }




    /// <summary>O endereço para onde este cliente aponta.</summary>
    public Uri? ServerUri => http.BaseAddress;

    /// <summary>O HttpClient da conexão, para os bytes dos anexos, que vão a endereços assinados sem o token.</summary>
    internal HttpClient Http => http;




    public async Task<T> GetAsync<T> ( string path ) =>
        await ReadAsync<T> ( await SendAsync ( HttpMethod.Get, path, null ).ConfigureAwait ( false ) ).ConfigureAwait ( false );




    public async Task<T?> PostAsync<T> ( string path, object? body = null ) =>
        await ReadAsync<T> ( await SendAsync ( HttpMethod.Post, path, body ).ConfigureAwait ( false ) ).ConfigureAwait ( false );




    public async Task PostAsync ( string path, object? body = null ) =>
        ( await SendAsync ( HttpMethod.Post, path, body ) ).Dispose ();




    public async Task PutAsync ( string path, object body ) =>
        ( await SendAsync ( HttpMethod.Put, path, body ) ).Dispose ();




    public async Task<T> PutAsync<T> ( string path, object body ) =>
        await ReadAsync<T> ( await SendAsync ( HttpMethod.Put, path, body ).ConfigureAwait ( false ) ).ConfigureAwait ( false );




    public async Task DeleteAsync ( string path ) =>
        ( await SendAsync ( HttpMethod.Delete, path, null ) ).Dispose ();




    /// <summary>Bytes de um recurso, ou <c>null</c> quando não existe.</summary>
    public async Task<byte[]?> GetBytesOrNullAsync ( string path )
    {
        // A 404 yields null instead of throwing, and any other failure still throws; the using
        // disposes the response after the bytes are read.
        using var response = await SendAsync ( HttpMethod.Get, path, null, notFoundIsNull: true ).ConfigureAwait ( false );

        return response is null ? null : await response.Content.ReadAsByteArrayAsync ().ConfigureAwait ( false );
    }




    /// <summary>Manda bytes brutos. O corpo não passa pelo JSON do resto da API.</summary>
    public async Task PutBytesAsync ( string path, byte[] content, string contentType ) =>
        ( await SendAsync ( HttpMethod.Put, path, new BinaryBody ( content, contentType ) ) ).Dispose ();




    /// <summary>
    /// With notFoundIsNull false the inner method never returns null, which is why the result is
    /// asserted non-null.
    /// </summary>
    Task<HttpResponseMessage> SendAsync ( HttpMethod method, string path, object? body ) =>
        SendAsync ( method, path, body, false )!;




    async Task<HttpResponseMessage?> SendAsync ( HttpMethod method, string path, object? body, bool notFoundIsNull )
    {
        // GetAccessTokenAsync already renews ahead of expiry by itself, so the 401 branch below
        // covers rejections that the local clock did not foresee.
        var response = await SendOnceAsync ( method, path, body,
            await session.GetAccessTokenAsync ().ConfigureAwait ( false ) ).ConfigureAwait ( false );

        // Um 401 é o token que venceu no caminho: renova uma vez e repete; um segundo 401 encerra a sessão.
        if ( response.StatusCode == HttpStatusCode.Unauthorized )
        {
            response.Dispose ();

            // This renewal can itself throw SessionExpiredException when the refresh token is
            // refused, and then the second send never happens.
            response = await SendOnceAsync ( method, path, body,
                await session.RenewAccessTokenAsync ().ConfigureAwait ( false ) ).ConfigureAwait ( false );

            if ( response.StatusCode == HttpStatusCode.Unauthorized )
            {
                response.Dispose ();

                // The renewal worked but the API still refused the new token, so the tokens and
                // the store are cleared and Ended is raised if a refresh token was still held.
                session.End ();

                throw new SessionExpiredException ();
            }
        }

        if ( notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound )
        {
            response.Dispose ();

            return null;
        }

        // The response is disposed only after the exception is built, because ToExceptionAsync
        // must read its body first.
        if ( !response.IsSuccessStatusCode )
            using ( response )
                throw await ToExceptionAsync ( response ).ConfigureAwait ( false );

        return response;
    }




    async Task<HttpResponseMessage> SendOnceAsync ( HttpMethod method, string path, object? body, string accessToken )
    {
        // A new message is built on every attempt, so the 401 retry sends a fresh request; the
        // path is resolved under v1/ against the client's base address.
        using var request = new HttpRequestMessage ( method, "v1/" + path );

        request.Headers.Authorization = new AuthenticationHeaderValue ( "Bearer", accessToken );

        // LiveOrigin is read on every send, so a change applies to the next request; a null
        // delegate or a null result adds no header.
        if ( LiveOrigin?.Invoke () is { } installation )
            request.Headers.Add ( "X-Live-Connection", installation );

        // Without a body no content is sent. A BinaryBody goes out as raw bytes with its own
        // content type. Anything else is serialized as JSON using its runtime type, so properties
        // of a derived type are written too.
        request.Content = body is null ? null

            : body is BinaryBody bytes ? new ByteArrayContent ( bytes.Content ) { Headers = { ContentType = new MediaTypeHeaderValue ( bytes.ContentType ) } }

            : JsonContent.Create ( body, body.GetType (), options: ApiJson.Options );

        try
        {
            return await http.SendAsync ( request ).ConfigureAwait ( false );
        }
        catch ( Exception ex ) when ( ex is HttpRequestException or TaskCanceledException )
        {
            throw new ServerUnavailableException ( ex );
        }
    }




    /// <summary>
    /// The response is always disposed here, so callers hand it over and must not use it
    /// afterwards.
    /// </summary>
    static async Task<T> ReadAsync<T> ( HttpResponseMessage response )
    {
        using ( response )
            return ( await response.Content.ReadFromJsonAsync<T> ( ApiJson.Options ).ConfigureAwait ( false ) )!;
    }




    /// <summary>
    /// Traduz a resposta de erro numa exceção, com o <c>detail</c> que a API mandou como mensagem quando houver.
    /// </summary>
    internal static async Task<Exception> ToExceptionAsync ( HttpResponseMessage response )
    {
        // Read before the switch because most branches prefer the server's detail over the
        // localized fallback.
        var detail = await ReadDetailAsync ( response );

        // Example: a 422 with a detail becomes a DomainException with that text, while a 429
        // always uses the fixed wait message and ignores detail. In the default arm, a 503 gives
        // ServerUnavailableException with ServerDown true and a 500 gives it with false, and an
        // unlisted status such as 400 becomes an HttpRequestException carrying the status code and
        // the detail.
        return response.StatusCode switch
        {
            HttpStatusCode.UnprocessableEntity => new DomainException ( detail ?? L.T ( "Operação inválida." ) ),

            HttpStatusCode.PaymentRequired => new PlanLimitException ( detail ?? ( PurchaseRules.MentionsPurchase ? L.T ( "Disponível na assinatura." ) : L.T ( "Não disponível no plano grátis." ) ) ),

            HttpStatusCode.Conflict => new ConflictException ( detail ?? L.T ( "Outra pessoa alterou isto enquanto você editava." ) ),

            HttpStatusCode.NotFound => new DomainException ( detail ?? L.T ( "Não encontrado." ) ),

            HttpStatusCode.Forbidden => new UnauthorizedAccessException ( detail ?? L.T ( "Você não tem permissão para isso." ) ),

            HttpStatusCode.TooManyRequests => new DomainException ( L.T ( "Muitas tentativas. Espere um minuto e tente de novo." ) ),

            _ => response.StatusCode >= HttpStatusCode.InternalServerError
                ? new ServerUnavailableException ( L.T ( "O servidor não conseguiu concluir a operação. Tente de novo." ) )
                { ServerDown = ServerUnavailableException.IsServerDown ( response.StatusCode ) }

                : new HttpRequestException ( $"{( int ) response.StatusCode} {response.ReasonPhrase}: {detail}", null, response.StatusCode ),
        };
    }




    /// <summary>
    /// Parses the body as a problem object. An empty or non-JSON body, a root that is not an
    /// object, or a detail that is not a string all end in null instead of an exception.
    /// </summary>
    static async Task<string?> ReadDetailAsync ( HttpResponseMessage response )
    {
        try
        {
            var problem = await response.Content.ReadFromJsonAsync<JsonElement> ();

            return problem.TryGetProperty ( "detail", out var detail ) ? detail.GetString () : null;
        }
        catch ( Exception ex ) when ( ex is JsonException or NotSupportedException or InvalidOperationException )
        {
            return null;
        }
    }




    /// <summary>Corpo de bytes brutos com o content type escolhido, que não passa pelo JSON.</summary>
    sealed record BinaryBody ( byte[] Content, string ContentType );


}
