/*
 * The self-update seam a desktop host fills (Velopack on an installed copy): download the newest
 * release, then restart into it.
 */
namespace Raltalix.Services;

public interface IAppUpdater
{
	/// <summary>Downloads a newer release; its version, or null when this one is the newest.</summary>
	Task<string?> DownloadAsync();

	/// <summary>Restarts into the release DownloadAsync fetched.</summary>
	void RestartToApply();
}
