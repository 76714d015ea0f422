/*
 * Runs a server on a free loopback port and points the app's real client classes at it. All of
 * them share one HttpClient: AuthSession uses it directly, and ApiClient wraps it together with
 * the session for the Http* services. The session keeps its refresh token in the nested in-memory
 * TokenStore, so tests can read Tokens.Token or build extra sessions from a saved token. Start
 * gives a fresh server. SignedUpAsync adds a registered, signed-in account. OtherAsync adds a
 * second connection on the same server that does not own it, so only the connection that started
 * the server disposes it.
 */
using Raltalix.Client;
using Raltalix.Server;

namespace Raltalix.Tests.Server;

/// <summary>The stand-in server on a free loopback port, with the app's own client classes pointed at it.</summary>
internal sealed class StandInConnection : IAsyncDisposable
{
    /// <summary>
    /// Tokens is set by its property initializer before this body runs, and Session must be built
    /// before Api, which takes it.
    /// </summary>
    private StandInConnection(StandIn server, bool ownsServer = true)
    {
        Server = server;
        _ownsServer = ownsServer;
        // Relative paths used by tests, such as v1/boards, resolve against this base address.
        Http = new HttpClient { BaseAddress = server.Address };
        Session = new AuthSession(Http, Tokens, ClientId);
        Api = new ApiClient(Http, Session);
        Signup = new AccountSignup(Http);
        Account = new HttpAccount(Api);
        Boards = new HttpBoardService(Api);
        BoardQueries = new HttpBoardQueries(Api);
        Tasks = new HttpTaskService(Api);
        TaskQueries = new HttpTaskQueries(Api);
        Templates = new HttpTemplateService(Api);
        Checklists = new HttpChecklistService(Api);
        Comments = new HttpCommentService(Api);
        Links = new HttpTaskLinkService(Api);
        People = new HttpPeopleService(Api);
        Attachments = new HttpAttachmentService(Api);
        Notifications = new HttpNotificationService(Api);
        Bulk = new HttpTaskBulkService(Api);
        Automations = new HttpAutomationService(Api);
    }

    /// <summary>
    /// False for connections from OtherAsync, so disposing those leaves the shared server running
    /// for the others.
    /// </summary>
    private readonly bool _ownsServer;

    public const string ClientId = "raltalix-desktop";

    public StandIn Server { get; }
    public HttpClient Http { get; }
    /// <summary>
    /// Starts with no refresh token until a sign-in saves one.
    /// </summary>
    public TokenStore Tokens { get; } = new(null);
    public AuthSession Session { get; }
    public ApiClient Api { get; }
    public AccountSignup Signup { get; }
    public HttpAccount Account { get; }
    public HttpBoardService Boards { get; }
    public HttpBoardQueries BoardQueries { get; }
    public HttpTaskService Tasks { get; }
    public HttpTaskQueries TaskQueries { get; }
    public HttpTemplateService Templates { get; }
    public HttpChecklistService Checklists { get; }
    public HttpCommentService Comments { get; }
    public HttpTaskLinkService Links { get; }
    public HttpPeopleService People { get; }
    public HttpAttachmentService Attachments { get; }
    public HttpNotificationService Notifications { get; }
    public HttpTaskBulkService Bulk { get; }
    public HttpAutomationService Automations { get; }

    /// <summary>
    /// UTC date, passed to task list queries as the current day.
    /// </summary>
    public static DateOnly Today => DateOnly.FromDateTime(DateTime.UtcNow);

    /// <summary>
    /// Port 0 in the address leaves the choice of a free port to the system; args go to the server
    /// as its settings.
    /// </summary>
    public static StandInConnection Start(params string[] args) => new(StandIn.Start("http://127.0.0.1:0", args));

    /// <summary>A new account, registered and signed in; args are the stand-in's settings (e.g. --allow-http-webhooks true).</summary>
    public static async Task<StandInConnection> SignedUpAsync(params string[] args)
    {
        // The account is registered and then signed in, because registering alone leaves Session
        // without tokens here.
        var connection = Start(args);
        await connection.Signup.RegisterAsync("Ana", "ana@example.com", "segredo123");
        await connection.Session.SignInAsync("ana@example.com", "segredo123");
        return connection;
    }

    /// <summary>Another person, registered and signed in on the same stand-in, which stays up when this one is disposed.</summary>
    public async Task<StandInConnection> OtherAsync(string name, string email)
    {
        // Shares the server but gets its own HttpClient, token store and session, so the two
        // accounts act independently.
        var other = new StandInConnection(Server, ownsServer: false);
        await other.Signup.RegisterAsync(name, email, "segredo123");
        await other.Session.SignInAsync(email, "segredo123");
        return other;
    }

    /// <summary>Another session of the same app, starting from the refresh token given.</summary>
    public AuthSession SessionFrom(string? refreshToken) => new(Http, new TokenStore(refreshToken), ClientId);

    public async ValueTask DisposeAsync()
    {
        // The client is always disposed; the server is disposed only when this connection started
        // it.
        Http.Dispose();
        if (_ownsServer)
            await Server.DisposeAsync();
    }

    /// <summary>
    /// In-memory ITokenStore: Load returns the held value, Save replaces it and Clear sets it to
    /// null, and Token exposes the current value to tests.
    /// </summary>
    internal sealed class TokenStore(string? token) : ITokenStore
    {
        public string? Token { get; private set; } = token;
        public string? Load() => Token;
        public void Save(string refreshToken) => Token = refreshToken;
        public void Clear() => Token = null;
    }
}
