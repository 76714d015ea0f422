/*
 * Static hook points that each host replaces to plug in platform behaviour; the defaults here keep
 * settings and the offline cache as files under AppPaths and store tokens through OsTokenStore.
 * Font fetching takes its server from the pinned URL, or else from the saved settings.
 * Notification taps, notification actions and shared-in tasks go through events. When no handler
 * is attached yet, the request is parked in a Pending property, so a request that arrives before
 * the UI subscribes still has a place to wait.
 */
using System.IO;
using System.Net.Http;
using Raltalix.Client;
using Raltalix.Core.Interfaces;
using Raltalix.Localization;

namespace Raltalix.Services;

public static class AppPlatform
{
	// The default server base. Relative endpoints are built against it with an "app/" path
	// segment appended, so it lives at the root.
	public const string OfficialServerUrl = "https://tasks.example/";

	// Platform seams wired by the hosts: keyring/file token store, native TLS handler,
	// the client id Google accepts for the official app, and the native sign-in browser
	// (loopback) that the server login URL opens in.
	public static Func<Uri, ITokenStore?> CreateTokenStore { get; set; } =
		server => OsTokenStore.TryCreate(AppPaths.DataDirectory, server);
	public static Func<HttpMessageHandler>? CreateHttpHandler { get; set; }
	public static string? ClientId { get; set; }
	public static Func<ILoginBrowser?> CreateLoginBrowser { get; set; } =
		() => new LoopbackLoginBrowser(new SystemBrowser());

	// Self-update and store-purchase seams, wired by hosts that ship beyond their store.
	public static IAppUpdater? Updater { get; set; }
	public static IStorePurchases? Store { get; set; }

	// Opens an in-app login/sign-up (a full WebView page on a WebView host, the system
	// browser loopback elsewhere).
	public static Func<Uri, string, Task>? DownloadInBrowser { get; set; }
	public static Action? SignedUp { get; set; }

	// When set, the connection is pinned to this server.
	public static string? FixedServerUrl { get; set; }

	// App settings, persisted by the host under the app data directory.
	public static Func<string?> ReadSettings { get; set; } = () =>
		File.Exists(AppPaths.SettingsPath) ? File.ReadAllText(AppPaths.SettingsPath) : null;
	/// <summary>
	/// The directory is created first because File.WriteAllText throws when the target folder does
	/// not exist yet, for example on a first run.
	/// </summary>
	public static Action<string> WriteSettings { get; set; } = json =>
	{
		Directory.CreateDirectory(AppPaths.DataDirectory);
		File.WriteAllText(AppPaths.SettingsPath, json);
	};

	// Brings the CJK + emoji fonts an interface language depends on, fetching any the host
	// doesn't bundle from the server (under "app/"). The connection is resolved from the
	// pinned server or the saved settings.
	public static Func<string, Task>? EnsureFontsAsync { get; set; } = language =>
	{
		var server = ClientSettings.ParseServerUrl(FixedServerUrl ?? ClientSettings.Load().ServerUrl);
		return CjkFonts.EnsureAsync(language, server != null ? new Uri(server, "app/") : null);
	};

	/// <summary>
	/// Settings are loaded again on every call, so a server changed since startup is picked up.
	/// </summary>
	public static Func<Task<bool>>? EnsureEmojiFontAsync { get; set; } = () =>
	{
		var server = ClientSettings.ParseServerUrl(FixedServerUrl ?? ClientSettings.Load().ServerUrl);
		return CjkFonts.EnsureEmojiAsync(server != null ? new Uri(server, "app/") : null);
	};

	// The offline cache, persisted by the host; null removes it.
	public static Func<string?> ReadOffline { get; set; } = () =>
		File.Exists(AppPaths.OfflinePath) ? File.ReadAllText(AppPaths.OfflinePath) : null;
	public static Action<string?> WriteOffline { get; set; } = json =>
	{
		// Null means drop the cache; File.Delete does not throw when the file is already absent.
		if (json == null)
		{
			File.Delete(AppPaths.OfflinePath);
			return;
		}
		Directory.CreateDirectory(AppPaths.DataDirectory);
		// The cache is written to a side file and then moved over the real one with overwrite. A
		// failure during the write therefore leaves the previous cache whole, never a truncated
		// file.
		var temp = AppPaths.OfflinePath + ".tmp";
		File.WriteAllText(temp, json);
		File.Move(temp, AppPaths.OfflinePath, true);
	};

	// Provider-backed sign-in-and-register handoff (GitHub / Google): open the host page; the
	// result returns via redirect or loopback, then CompleteRedirectSignIn finishes it.
	public static Func<ServerConnection, string, Task>? RedirectProviderSignIn { get; set; }
	public static Func<ServerConnection, Task<bool>>? CompleteRedirectSignIn { get; set; }

	// Push registration, wired by hosts that have push: yields this device's platform and
	// registration token, null when unavailable.
	public static Func<Task<(PushPlatform Platform, string Token)?>>? GetPushTokenAsync { get; set; }

	// Native system notification, wired by hosts whose push notifications can arrive while
	// the window is hidden. taskId routes a click back to that task; hosts without click
	// support ignore it.
	public static Action<string, string, Guid?>? ShowSystemNotification { get; set; }

	// Takes an assistant wizard link in-app; the browser fallback handles it when no host
	// handler is wired.
	public static Func<Uri, string, Task<bool>>? OpenInApp { get; set; }

	// The host's current assistant link.
	public static Func<Task<Uri?>>? LastAssistantLink { get; set; }

	// Switches the (single) app window to its assistants view.
	public static Action? ShowAssistants { get; set; }

	// Whether the app window has focus — a push arriving while the user is in the app is
	// handled in place rather than surfaced as a notification.
	public static Func<bool>? IsAppActive { get; set; } = () => true;

	public static Action? ShowMainWindow { get; set; }

	// Push-notification tap: open this task. Parked until a handler is attached.
	public static event Action<Guid>? TaskOpenRequested;

	/// <summary>
	/// Holds only the most recent parked request, so a second tap before any handler attaches
	/// overwrites the first. Nothing here replays it to a handler that subscribes later.
	/// </summary>
	public static Guid? PendingTaskToOpen { get; set; }

	public static void RequestOpenTask(Guid taskId)
	{
		// Copying the event to a local keeps the null check and the call on the same delegate,
		// even if the last handler unsubscribes in between.
		var handler = TaskOpenRequested;
		if (handler != null) handler(taskId);
		else PendingTaskToOpen = taskId;
	}

	// Notification action button (complete / snooze), tapped from the notification itself —
	// the app may be closed.
	public static event Action<Guid, PushTaskAction>? TaskActionRequested;

	/// <summary>
	/// Parked the same way as PendingTaskToOpen: only the latest action survives.
	/// </summary>
	public static (Guid taskId, PushTaskAction action)? PendingTaskAction { get; set; }

	public static void RequestTaskAction(Guid taskId, PushTaskAction action)
	{
		var handler = TaskActionRequested;
		if (handler != null) handler(taskId, action);
		else PendingTaskAction = (taskId, action);
	}

	// The wire form of a push task action id (PushTaskAction).
	public static PushTaskAction? ParseTaskAction(string? id) => id switch
	{
		"complete" => PushTaskAction.Complete,
		"snooze" => PushTaskAction.Snooze,
		_ => null
	};

	// A task handed over by the OS share target. Brought to a handler that is already
	// attached, kept pending until one is.
	public static event Action<SharedTask>? NewTaskRequested;

	/// <summary>
	/// Parked until a NewTaskRequested handler exists; a later share replaces an earlier unhandled
	/// one.
	/// </summary>
	public static SharedTask? PendingNewTask { get; set; }

	public static void RequestNewTask(SharedTask task)
	{
		var handler = NewTaskRequested;
		if (handler != null) handler(task);
		else PendingNewTask = task;
	}

	// Desktop home-screen widget: receives the open tasks.
	public static Action<IReadOnlyList<WidgetTask>>? UpdateWidget { get; set; }
}

// A task handed over by the OS share target: title (from the shared subject
// line) and description (its body).
public sealed record SharedTask(string Title, string? Description)
{
	// Without a subject, the body's first line becomes the title; a subject is kept as is.
	public static SharedTask FromShared(string? subject, string? text)
	{
		// Both inputs are trimmed, so a whitespace-only subject counts as missing.
		var body = text?.Trim() ?? string.Empty;
		var title = subject?.Trim() ?? string.Empty;
		if (title.Length == 0)
		{
			// Splitting on '\n' and then trimming also drops a trailing '\r' from a CRLF body.
			var firstLine = body.Split('\n', 2)[0].Trim();
			// A 150-character first line becomes its first 117 characters, right-trimmed, plus
			// "...", which is at most 120 characters.
			title = firstLine.Length > 120
				? firstLine[..117].TrimEnd() + "..."
				: firstLine;
			// Text "Call Bob" with no subject gives title "Call Bob" and no description. "Buy
			// milk\nfrom store" keeps the whole text as the description, and a single line longer
			// than 120 characters is kept too, so the cut title loses nothing.
			if (firstLine == body && body.Length <= 120) body = string.Empty;
		}
		// An empty body becomes a null Description; the title itself can still be empty when both
		// inputs were blank.
		return new SharedTask(title, body.Length > 0 ? body : null);
	}
}

// One open task as the desktop home-screen widget shows it.
public sealed record WidgetTask(Guid Id, string Title, string Due, bool Overdue);
