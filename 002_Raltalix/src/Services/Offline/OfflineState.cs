/*
 * Tracks whether the server is unreachable and whether it reported maintenance, raising Changed
 * only when one of the two flags actually changes.
 */
using Raltalix.Client;

namespace Raltalix.Services.Offline;

/// Whether the app lost the connection to its server.
public class OfflineState
{
	private bool _isOffline;
	private bool _isMaintenance;

	public bool IsOffline => _isOffline;

	/// Turned off again with the next successful request.
	public bool IsMaintenance => _isOffline && _isMaintenance;

	public event EventHandler? Changed;

	/// <summary>
	/// Maintenance is set only when the exception reports ServerDown; a call without an exception
	/// counts as a plain outage.
	/// </summary>
	public void ReportOffline(ServerUnavailableException? error = null) => Set(true, error?.ServerDown ?? false);

	public void ReportOnline() => Set(false, false);

	/// Raises Changed without a change of state.
	public void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);

	private void Set(bool offline, bool maintenance)
	{
		// Repeated reports of the same state do nothing, so failing requests don't raise Changed
		// again and again.
		if (_isOffline == offline && _isMaintenance == maintenance)
			return;
		_isOffline = offline;
		_isMaintenance = maintenance;
		Changed?.Invoke(this, EventArgs.Empty);
	}
}
