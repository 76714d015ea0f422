/*
 * Everything that talks to one server address: the HttpClient (with the host's handler when it
 * sets one), the session and its token store, the anonymous signup calls, the ApiClient and the
 * Http* services over it. The sign-in screen keeps one per typed address; once signed in, the
 * shell hands it to the main screen, and disposing it closes the HttpClient.
 */
using System.Net.Http;
using Raltalix.Client;

namespace Raltalix.Services;

public sealed class ServerConnection : IDisposable
{
	/// <summary>Sent as client_id when the host sets no AppPlatform.ClientId.</summary>
	public const string DefaultClientId = "raltalix-desktop";

	private readonly HttpClient _http;

	private ServerConnection(Uri server, HttpClient http, ITokenStore tokens)
	{
		Server = server;
		_http = http;
		Session = new AuthSession(http, tokens, AppPlatform.ClientId ?? DefaultClientId);
		Signup = new AccountSignup(http);
		Api = new ApiClient(http, Session);
		Account = new HttpAccount(Api);
		Tasks = new HttpTaskService(Api);
		TaskQueries = new HttpTaskQueries(Api);
		TaskBulk = new HttpTaskBulkService(Api);
		Boards = new HttpBoardService(Api);
		BoardQueries = new HttpBoardQueries(Api);
		Checklists = new HttpChecklistService(Api);
		Comments = new HttpCommentService(Api);
		Links = new HttpTaskLinkService(Api);
		People = new HttpPeopleService(Api);
		Attachments = new HttpAttachmentService(Api);
		Notifications = new HttpNotificationService(Api);
		Templates = new HttpTemplateService(Api);
		Companies = new HttpCompanyService(Api);
		Webhooks = new HttpWebhookService(Api);
		Automations = new HttpAutomationService(Api);
		Imports = new HttpImportService(Api);
		Stats = new HttpStatsService(Api);
		PushDevices = new HttpPushDeviceService(Api);
		Ops = new HttpOpsService(Api);
	}

	/// <summary>
	/// The server must be a ParseServerUrl result: API paths are relative to it. Without a token
	/// store from the host, the refresh token is kept in memory for this run only.
	/// </summary>
	public static ServerConnection Create(Uri server)
	{
		var http = AppPlatform.CreateHttpHandler is { } handler ? new HttpClient(handler()) : new HttpClient();
		http.BaseAddress = server;
		return new ServerConnection(server, http, AppPlatform.CreateTokenStore(server) ?? new MemoryTokenStore());
	}

	public Uri Server { get; }
	public AuthSession Session { get; }
	public AccountSignup Signup { get; }
	public ApiClient Api { get; }
	public HttpAccount Account { get; }
	public HttpTaskService Tasks { get; }
	public HttpTaskQueries TaskQueries { get; }
	public HttpTaskBulkService TaskBulk { get; }
	public HttpBoardService Boards { get; }
	public HttpBoardQueries BoardQueries { get; }
	public HttpChecklistService Checklists { get; }
	public HttpCommentService Comments { get; }
	public HttpTaskLinkService Links { get; }
	public HttpPeopleService People { get; }
	public HttpAttachmentService Attachments { get; }
	public HttpNotificationService Notifications { get; }
	public HttpTemplateService Templates { get; }
	public HttpCompanyService Companies { get; }
	public HttpWebhookService Webhooks { get; }
	public HttpAutomationService Automations { get; }
	public HttpImportService Imports { get; }
	public HttpStatsService Stats { get; }
	public HttpPushDeviceService PushDevices { get; }
	public HttpOpsService Ops { get; }

	public void Dispose() => _http.Dispose();

	private sealed class MemoryTokenStore : ITokenStore
	{
		private string? _token;
		public string? Load() => _token;
		public void Save(string refreshToken) => _token = refreshToken;
		public void Clear() => _token = null;
	}
}
