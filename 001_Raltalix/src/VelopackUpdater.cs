/*
 * Adapts Velopack's UpdateManager to IAppUpdater. DownloadAsync checks the feed, downloads and
 * remembers the release, and RestartToApply later applies that remembered release.
 */
using System;
using System.Threading.Tasks;
using Raltalix.Services;
using Velopack;

namespace Raltalix;

public sealed class VelopackUpdater(UpdateManager manager) : IAppUpdater
{
    /// <summary>Where release feeds live. Overridable for staging.</summary>
    public const string DefaultUrl = "https://downloads.raltalix.example/desktop";

    /// <summary>Null when not running from a Velopack install.</summary>
    public static VelopackUpdater? TryCreate()
    {
        // A non-empty RALTALIX_UPDATE_URL wins; if it is unset or empty, DefaultUrl is used.
        var source = Environment.GetEnvironmentVariable("RALTALIX_UPDATE_URL") is { Length: > 0 } url
            ? url : DefaultUrl;
        var manager = new UpdateManager(source);
        // Outside an installed copy there is nothing to update, so AppPlatform.Updater stays null.
        if (!manager.IsInstalled) return null;
        return new VelopackUpdater(manager);
    }

    private UpdateInfo? _ready;

    public async Task<string?> DownloadAsync()
    {
        var update = await manager.CheckForUpdatesAsync();
        if (update is null) return null;

        await manager.DownloadUpdatesAsync(update);
        _ready = update;
        return update.TargetFullRelease.Version.ToString();
    }

    public void RestartToApply()
    {
        // Does nothing unless DownloadAsync has finished with an update.
        if (_ready is not null) manager.ApplyUpdatesAndRestart(_ready.TargetFullRelease);
    }
}
