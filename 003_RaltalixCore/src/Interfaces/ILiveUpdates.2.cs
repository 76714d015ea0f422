using Raltalix.Core.Api;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ILiveUpdates
{
    // A signal says that a task or board changed - what to draw is fetched.
    // Who made the change rides along, so a client can tell its own echo from
    // someone else's.
    event EventHandler<LiveChange>? Changed;

    // The server asks for everything to be redrawn.
    event EventHandler? Resynced;

    // One notification the server just made. Pushed rather than fetched so the
    // bell jumps the moment a mention lands instead of a poll away.
    event EventHandler<Notification>? NotificationReceived;

    // Notifications were read somewhere else, so this client's unread count is
    // stale now.
    event EventHandler? NotificationsRead;

    /// <summary>
    /// Events are only raised between StartAsync and StopAsync.
    /// </summary>
    Task StartAsync();
    Task StopAsync();
}
