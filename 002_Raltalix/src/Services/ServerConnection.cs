/*
 * Everything that talks to one server address: the HttpClient (with the host's handler when it
 * sets one), the session and its token store, the anonymous signup calls, the ApiClient and the
 * Http* services over it. The sign-in screen keeps one per typed address; once signed in, the
 * shell hands it to the main screen, and disposing it closes the HttpClient. The task, query,
 * checklist, comment, link and people services it hands out are the offline wrappers around the
 * Http ones, over one snapshot store and one offline state; the sync replays the store's outbox
 * through the Http services themselves.
 */
using System.Net.Http;
using Raltalix.Client;
using Raltalix.Services.Offline;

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
		Store = new OfflineStore(server);
		Cache = new OfflineCache(Store);
		var tasks = new HttpTaskService(Api);
		var checklists = new HttpChecklistService(Api);
		var comments = new HttpCommentService(Api);
		Tasks = new OfflineTaskService(tasks, Store, Offline);
		TaskQueries = new OfflineTaskQueries(new HttpTaskQueries(Api), Store, Offline);
		TaskBulk = new HttpTaskBulkService(Api);
		Boards = new HttpBoardService(Api);
		BoardQueries = new OfflineBoardQueries(new HttpBoardQueries(Api), Store, Offline);
		Checklists = new OfflineChecklistService(checklists, Store, Offline);
		Comments = new OfflineCommentService(comments, Store, Offline);
		Links = new OfflineTaskLinkService(new HttpTaskLinkService(Api), Store, Offline);
		People = new OfflinePeopleService(new HttpPeopleService(Api), Store, Offline);
		Attachments = new HttpAttachmentService(Api);
		Sync = new OfflineSync(Store, Offline, tasks, checklists, comments, Attachments);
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
	/// <summary>What was last read from this server, and the changes waiting for it.</summary>
	public OfflineStore Store { get; }
	public OfflineCache Cache { get; }
	/// <summary>Whether the server answers; every offline service reports to it.</summary>
	public OfflineState Offline { get; } = new();
	public OfflineSync Sync { get; }
	public OfflineTaskService Tasks { get; }
	public OfflineTaskQueries TaskQueries { get; }
	public HttpTaskBulkService TaskBulk { get; }
	public HttpBoardService Boards { get; }
	public OfflineBoardQueries BoardQueries { get; }
	public OfflineChecklistService Checklists { get; }
	public OfflineCommentService Comments { get; }
	public OfflineTaskLinkService Links { get; }
	public OfflinePeopleService People { get; }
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
