using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Logging;
using Raltalix.Client;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;

[assembly: AvaloniaTestApplication(typeof(Raltalix.Tests.App.AppTestPlatform))]

namespace Raltalix.Tests.App;

/// <summary>
/// The app's platform hooks pointed at memory (settings and refresh tokens), so tests never touch
/// the person's data folder; and the app itself on the headless platform, with a desktop lifetime
/// so that it opens its main window as on a desktop.
/// </summary>
public static class AppTestPlatform
{
    public static string? Settings { get; set; }

    public static string? Offline { get; set; }

    public static Dictionary<Uri, Tokens> TokenStores { get; } = [];

    /// <summary>Empty settings (the language pinned, so the system's does not leak into other tests) and no tokens.</summary>
    public static void Reset()
    {
        Settings = "{\"Language\":\"pt\"}";
        TokenStores.Clear();
        AppPlatform.ReadSettings = () => Settings;
        AppPlatform.WriteSettings = json => Settings = json;
        AppPlatform.CreateTokenStore = server => TokenStores.TryGetValue(server, out var store) ? store : TokenStores[server] = new Tokens();
        AppPlatform.CreateLoginBrowser = () => new LoopbackLoginBrowser(new SystemBrowser());
        // No main screen of an earlier test keeps taking the host's requests.
        foreach (var name in (string[])["TaskOpenRequested", "TaskActionRequested", "NewTaskRequested"])
            typeof(AppPlatform).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        (AppPlatform.PendingTaskToOpen, AppPlatform.PendingTaskAction, AppPlatform.PendingNewTask) = (null, null, null);
        // The offline cache in memory too, and the files waiting for a connection in a temporary folder.
        Offline = null;
        AppPlatform.ReadOffline = () => Offline;
        AppPlatform.WriteOffline = json => Offline = json;
        AppPlatform.CreateHttpHandler = null;
        Raltalix.Services.Offline.OfflineFiles.Directory = Path.Combine(Path.GetTempPath(), "raltalix-tests-offline-files");
    }

    /// <summary>An account on the stand-in, made through the app's signup client.</summary>
    public static async Task RegisterAsync(StandIn server, string email = "ana@example.com", string password = "segredo123")
    {
        using var http = new HttpClient { BaseAddress = server.Address };
        await new AccountSignup(http).RegisterAsync("Ana", email, password);
    }

    /// <summary>A new account on the stand-in, signed in, with its main screen loaded.</summary>
    public static async Task<(MainViewModel Main, ServerConnection Server)> SignedInMainAsync(StandIn server,
        IDialogService? dialogs = null, Func<SheetViewModel, Task>? sheets = null, string email = "ana@example.com")
    {
        await RegisterAsync(server, email);
        var connection = ServerConnection.Create(server.Address);
        await connection.Session.SignInAsync(email, "segredo123");
        var main = new MainViewModel(connection, dialogs ?? new Yes(), sheets ?? (sheet => sheet.Closed));
        await main.LoadAsync();
        return (main, connection);
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        Reset();
        var builder = AppBuilder.Configure<global::Raltalix.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        // The headless session sets the app up without a lifetime; the desktop one is handed to the
        // builder the way SetupWithLifetime would, so App.OnFrameworkInitializationCompleted sees it.
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(builder, new ClassicDesktopStyleApplicationLifetime());
        return builder;
    }

    public sealed class Tokens : ITokenStore
    {
        public string? Token { get; set; }
        public string? Load() => Token;
        public void Save(string refreshToken) => Token = refreshToken;
        public void Clear() => Token = null;
    }
}

/// <summary>Keeps the warnings Avalonia logs (a binding to a missing member is one).</summary>
public sealed class Warnings : ILogSink
{
    public List<string> Messages { get; } = [];
    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;
    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Messages.Add(messageTemplate);
    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues) =>
        Messages.Add(messageTemplate + " " + string.Join(", ", propertyValues));
}

/// <summary>A dialog service that confirms everything, picks the first choice and keeps the alerts.</summary>
public sealed class Yes : IDialogService
{
    public List<string> Alerts { get; } = [];
    public Task<bool> ConfirmAsync(string message, string confirmText, bool destructive = false, string? title = null) => Task.FromResult(true);
    public Task AlertAsync(string message, string? detail = null) { Alerts.Add(message + "\n" + detail); return Task.CompletedTask; }
    public Task<int?> ChooseAsync(string title, string message, IReadOnlyList<string> options, string confirmText) => Task.FromResult<int?>(0);
}

/// <summary>The app tests share the platform hooks above, so they run one at a time.</summary>
[CollectionDefinition(nameof(AppTestPlatform), DisableParallelization = true)]
public sealed class AppCollection;
