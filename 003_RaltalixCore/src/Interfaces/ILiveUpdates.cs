/*
 * Client-side contract for live updates. StartAsync opens the hub connection and signs it in, and
 * the events then report new notifications, read inboxes, resynchronisation, committed changes and
 * typing. Attach handlers before calling StartAsync: as with any C# event, a notice raised before
 * a handler is attached is not seen by it. Treat Resynced as a signal to reload everything,
 * because notices sent while the connection was down may have been missed.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>The client's end of live updates: the one open connection to the hub that serves them, and the events it
/// raises for what it is told (docs/auth.md).
///
/// Everything it is told about is read back with the same requests as before, so the screens know nothing of the way a
/// result got here.</summary>
public interface ILiveUpdates
{
    /// <summary>A new notification arrived for the active user.</summary>
    event EventHandler<Notification>? NotificationReceived;

    /// <summary>The active user's notifications were read or cleared elsewhere, so the inbox is read again.</summary>
    event EventHandler? NotificationsRead;

    /// <summary>The connection was lost and formed again, so the client may have missed notices and reads everything
    /// again from the start.</summary>
    event EventHandler? Resynced;

    /// <summary>A committed change somewhere the active person can see one (docs/auth.md): a card is repainted or a
    /// board rebuilt.</summary>
    event EventHandler<LiveChange>? Changed;

    /// <summary>Somebody began writing a comment on a task of the active person's (US-231). Nothing was stored and
    /// nothing is asked again.</summary>
    event EventHandler<LiveTyping>? Typing;

    /// <summary>Connects, if there is anywhere to connect to, and signs the connection in with the bearer token of the
    /// person already signed in (docs/auth.md). A connection that cannot be made is given up quietly.</summary>
    Task StartAsync();

    /// <summary>
    /// Counterpart of StartAsync that closes the connection it opened.
    /// </summary>
    Task StopAsync();
}
