/*
 * Checks how ApiClient, AuthSession and HttpAttachmentService behave over a scripted HTTP handler,
 * with no real server. FakeServer records every request it sees, body included, and answers it
 * through a function. Connect sends /connect/token to numbered token replies and every other
 * request to the test's own function. Each test then asserts on the exception thrown, the order of
 * recorded requests, the bearer tokens sent, or what the MemoryTokenStore holds afterwards.
 */
using System.Net;
using System.Text;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Tests.Client;

/// <summary>A server played by the test: each request is logged and answered by the given function.</summary>
internal sealed class FakeServer(Func<HttpRequestMessage, HttpResponseMessage> reply) : HttpMessageHandler
{
    /// <summary>
    /// Requests are filled in arrival order, so tests can index them. In tests built with Connect,
    /// entry 0 is the token fetch that comes before the first API call.
    /// </summary>
    public List<(HttpMethod Method, string Path, string? Bearer, byte[] Body)> Requests { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read here, before reply runs, so it stays available for assertions after the
        // request is gone. A request without content is logged with an empty array.
        var body = request.Content is null ? [] : await request.Content.ReadAsByteArrayAsync(cancellationToken);
        // Bearer is null when no Authorization header was sent. The attachment test relies on this
        // to show that storage URLs get no token.
        Requests.Add((request.Method, request.RequestUri!.PathAndQuery, request.Headers.Authorization?.Parameter, body));
        return reply(request);
    }

    /// <summary>
    /// Wraps a JSON string as a UTF-8 application/json reply with the given status.
    /// </summary>
    public static HttpResponseMessage Json(HttpStatusCode status, string json) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };

    /// <summary>Token replies numbered from 1: access a1 with refresh r2, then a2 with r3, and so on.</summary>
    public static HttpResponseMessage Tokens(int n) =>
        Json(HttpStatusCode.OK, $$"""{"access_token":"a{{n}}","expires_in":3600,"refresh_token":"r{{n + 1}}"}""");
}

/// <summary>
/// Keeps the refresh token in a property so tests can read what the session saved or cleared. Save
/// overwrites, so only the latest token is held.
/// </summary>
internal sealed class MemoryTokenStore(string? token) : ITokenStore
{
    public string? Token { get; private set; } = token;
    public string? Load() => Token;
    public void Save(string refreshToken) => Token = refreshToken;
    public void Clear() => Token = null;
}

public class ApiClientTests
{
    /// <summary>A session resumed from a stored refresh token, over the fake server.</summary>
    private static (ApiClient Api, AuthSession Session, MemoryTokenStore Store, FakeServer Server) Connect(Func<HttpRequestMessage, HttpResponseMessage> api)
    {
        // One counter serves all token requests on this connection: the first gets a1 with r2, the
        // second gets a2 with r3.
        var tokens = 0;
        // Matching on AbsolutePath sends every token request here whatever its query. API calls
        // fall through to the test's function.
        var server = new FakeServer(request => request.RequestUri!.AbsolutePath == "/connect/token" ? FakeServer.Tokens(++tokens) : api(request));
        // Relative paths such as "tasks/1" resolve against this base, and the recorded paths show
        // them arriving under /v1/.
        var http = new HttpClient(server) { BaseAddress = new Uri("http://127.0.0.1:5080/") };
        var store = new MemoryTokenStore("r1");
        var session = new AuthSession(http, store, "raltalix-desktop");
        // ResumeOffline makes no request: the Unauthorized test records its first token fetch only
        // when the first API call starts. So r1 is not exchanged until then.
        Assert.True(session.ResumeOffline());
        return (new ApiClient(http, session), session, store, server);
    }

    /// <summary>
    /// Each row pairs a status and body with the exception type and message expected. The detail
    /// text is passed through for 422, 402 and 400. The 409, 404, 403 and 500 rows get fixed
    /// messages whatever the body holds. A 400 has no type of its own and comes out as
    /// HttpRequestException, prefixed with the status line.
    /// </summary>
    [Theory]
    [InlineData(422, """{"detail":"O título não pode ficar vazio."}""", typeof(DomainException), "O título não pode ficar vazio.")]
    [InlineData(402, """{"detail":"Anexos até 10 MB no plano grátis."}""", typeof(PlanLimitException), "Anexos até 10 MB no plano grátis.")]
    [InlineData(409, "", typeof(ConflictException), "Outra pessoa alterou isto enquanto você editava.")]
    [InlineData(404, """{"title":"Not Found"}""", typeof(DomainException), "Não encontrado.")]
    [InlineData(403, "", typeof(UnauthorizedAccessException), "Você não tem permissão para isso.")]
    [InlineData(500, "oops", typeof(ServerUnavailableException), "O servidor não conseguiu concluir a operação. Tente de novo.")]
    [InlineData(400, """{"detail":"campo"}""", typeof(HttpRequestException), "400 Bad Request: campo")]
    public async Task ErrorReplies_BecomeTheExceptionsTheScreensCatch(int status, string body, Type expected, string message)
    {
        var (api, _, _, _) = Connect(_ => FakeServer.Json((HttpStatusCode)status, body));

        // Record.ExceptionAsync returns null when nothing is thrown, which makes IsType fail
        // rather than the test pass.
        var error = await Record.ExceptionAsync(() => api.PutAsync("tasks/1", new { title = "" }));

        Assert.IsType(expected, error);
        Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task GatewayStatus_MarksTheServerAsDown()
    {
        // A bare 503 with no body.
        var (api, _, _, _) = Connect(_ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));

        var error = await Assert.ThrowsAsync<ServerUnavailableException>(() => api.DeleteAsync("tasks/1"));

        // ServerDown must be set for this status; the 500 row does not check it.
        Assert.True(error.ServerDown);
    }

    [Fact]
    public async Task Unauthorized_RenewsTheTokenOnceAndSendsAgain()
    {
        // Only the first access token is refused, so the retry with a2 succeeds.
        var (api, _, store, server) = Connect(request => request.Headers.Authorization!.Parameter == "a1"
            ? new HttpResponseMessage(HttpStatusCode.Unauthorized)
            : FakeServer.Json(HttpStatusCode.OK, """{"count":7}"""));

        var count = await api.GetAsync<CountResponse>("notifications/unread-count");

        Assert.Equal(7, count.Count);
        // The expected order is: token fetch for a1, refused call, renewal for a2, then the same
        // call sent again. A third token request would mean a second renewal.
        Assert.Equal(["/connect/token", "/v1/notifications/unread-count", "/connect/token", "/v1/notifications/unread-count"],
            server.Requests.Select(r => r.Path));
        Assert.Equal("a2", server.Requests[^1].Bearer);
        // r3 came with a2, so the store must hold the rotated token, not the r1 it started with.
        Assert.Equal("r3", store.Token);
    }

    [Fact]
    public async Task UnauthorizedAfterRenewal_EndsTheSession()
    {
        // Every API call is refused, including the one sent with a2.
        var (api, session, store, server) = Connect(_ => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        var ended = 0;
        session.Ended += (_, _) => ended++;

        await Assert.ThrowsAsync<SessionExpiredException>(() => api.GetAsync<CountResponse>("notifications/unread-count"));

        // Token, call, renewal and retry make four requests, with no second retry.
        Assert.Equal(4, server.Requests.Count);
        // Ended fires exactly once, and both the session and the store end up cleared.
        Assert.Equal(1, ended);
        Assert.False(session.IsSignedIn);
        Assert.Null(store.Token);
    }

    [Fact]
    public async Task SigningOutWhileARenewalIsAnswered_StaysSignedOut()
    {
        // Declared before the handler so the lambda can call SignOutAsync on the session built
        // below.
        AuthSession session = null!;
        var http = new HttpClient(new FakeServer(request =>
        {
            // Sign-out starts while the renewal reply is still being produced, and it is not
            // awaited. The test expects the valid a1 reply that follows to be dropped rather than
            // to sign the session back in.
            if (request.RequestUri!.AbsolutePath == "/connect/token") _ = session.SignOutAsync();
            return FakeServer.Tokens(1);
        })) { BaseAddress = new Uri("http://127.0.0.1:5080/") };
        var store = new MemoryTokenStore("r1");
        session = new AuthSession(http, store, "raltalix-desktop");
        Assert.True(session.ResumeOffline());

        await Assert.ThrowsAsync<SessionExpiredException>(session.RenewAccessTokenAsync);

        Assert.False(session.IsSignedIn);
        Assert.Null(store.Token);
    }

    [Theory]
    [InlineData("{}")]
    [InlineData("[]")]
    public async Task ATokenRefusalWithoutAnErrorCode_IsServerTrouble(string body)
    {
        // The 400 body has no error field, whether it is an object or an array, so it must not be
        // read as a rejected refresh token.
        var session = new AuthSession(new HttpClient(new FakeServer(_ => FakeServer.Json(HttpStatusCode.BadRequest, body)))
            { BaseAddress = new Uri("http://127.0.0.1:5080/") }, new MemoryTokenStore("r1"), "raltalix-desktop");

        await Assert.ThrowsAsync<ServerUnavailableException>(session.TryResumeAsync);
    }

    [Fact]
    public async Task Attachments_SendAndFetchTheBytesAtTheSignedUrlsWithoutTheToken()
    {
        var id = Guid.NewGuid();
        var task = Guid.NewGuid();
        byte[]? stored = null;
        // Routes each step of the upload and download. The create call returns a signed upload
        // URL, and the PUT to that URL stores the bytes. The complete call returns the attachment,
        // and the download call returns a second signed URL that is served from stored.
        var (api, _, _, server) = Connect(request => (request.Method.Method, request.RequestUri!.AbsolutePath) switch
        {
            ("POST", var p) when p == $"/v1/tasks/{task}/attachments" =>
                FakeServer.Json(HttpStatusCode.OK, $$"""{"attachmentId":"{{id}}","uploadUrl":"http://127.0.0.1:5080/storage/k1?sig=s"}"""),
            ("PUT", "/storage/k1") => new HttpResponseMessage(HttpStatusCode.OK),
            ("POST", var p) when p == $"/v1/attachments/{id}/complete" =>
                FakeServer.Json(HttpStatusCode.OK, $$"""{"id":"{{id}}","taskId":"{{task}}","fileName":"a.txt","sizeBytes":3}"""),
            ("GET", var p) when p == $"/v1/attachments/{id}/download" =>
                FakeServer.Json(HttpStatusCode.OK, """{"url":"http://127.0.0.1:5080/storage/k1?sig=d"}"""),
            ("GET", "/storage/k1") => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(stored!) },
            _ => new HttpResponseMessage(HttpStatusCode.NotFound),
        });
        var files = new HttpAttachmentService(api);
        var statuses = new List<string>();

        // statuses.Add receives the progress texts. The null is the comment id, which shows up as
        // commentId:null in the create body.
        var attachment = await files.UploadAsync(task, null, "a.txt", new MemoryStream("abc"u8.ToArray()), statuses.Add,
            TestContext.Current.CancellationToken);
        // Captured after the upload so that the GET route, which reads stored only when it runs,
        // returns exactly the bytes that were PUT.
        stored = server.Requests.Single(r => r.Method == HttpMethod.Put).Body;
        using var downloaded = new MemoryStream();
        await files.DownloadAsync(id, downloaded, TestContext.Current.CancellationToken);

        Assert.Equal(id, attachment.Id);
        // Entry 0 is the token fetch, so entry 1 is the create call.
        Assert.Equal("""{"fileName":"a.txt","sizeBytes":3,"commentId":null}""", Encoding.UTF8.GetString(server.Requests[1].Body));
        Assert.Equal("abc"u8.ToArray(), downloaded.ToArray());
        // Storage URLs carry a sig query of their own, and no request to them may carry the bearer
        // token.
        Assert.All(server.Requests.Where(r => r.Path.StartsWith("/storage/")), r => Assert.Null(r.Bearer));
        // Only the completion step reports a status here.
        Assert.Equal(["Concluindo a.txt"], statuses);
    }
}
