using Raltalix.Client;
using Raltalix.Server;

namespace Raltalix.Tests.Server;

/// <summary>The stand-in server on a free loopback port, with the app's own client classes pointed at it.</summary>
internal sealed class StandInConnection : IAsyncDisposable
{
    private StandInConnection(StandIn server)
    {
        Server = server;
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
    }

    public const string ClientId = "raltalix-desktop";

    public StandIn Server { get; }
    public HttpClient Http { get; }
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

    public static DateOnly Today => DateOnly.FromDateTime(DateTime.UtcNow);

    public static StandInConnection Start() => new(StandIn.Start());

    /// <summary>A new account, registered and signed in.</summary>
    public static async Task<StandInConnection> SignedUpAsync()
    {
        var connection = Start();
        await connection.Signup.RegisterAsync("Ana", "ana@example.com", "segredo123");
        await connection.Session.SignInAsync("ana@example.com", "segredo123");
        return connection;
    }

    /// <summary>Another session of the same app, starting from the refresh token given.</summary>
    public AuthSession SessionFrom(string? refreshToken) => new(Http, new TokenStore(refreshToken), ClientId);

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await Server.DisposeAsync();
    }

    internal sealed class TokenStore(string? token) : ITokenStore
    {
        public string? Token { get; private set; } = token;
        public string? Load() => Token;
        public void Save(string refreshToken) => Token = refreshToken;
        public void Clear() => Token = null;
    }
}
