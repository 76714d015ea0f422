namespace Raltalix.Core.Api;

// What travels between the browser and the live hub. The constants are what
// the client listens for and the server invokes.
public static class LiveContract
{
    /// <summary>
    /// Relative path, so the client resolves it against the API base address.
    /// </summary>
    public const string HubPath = "v1/live";

    /// <summary>
    /// The values are the member names, so renaming a constant changes the wire name both ends
    /// listen for.
    /// </summary>
    public const string Notified = nameof(Notified);

    public const string NotificationsRead = nameof(NotificationsRead);

    // Nothing useful was said about what changed: redraw it all.
    public const string Resync = nameof(Resync);

    /// <summary>
    /// Carries a LiveChange, and its Origin lets a client drop its own echo.
    /// </summary>
    public const string Changed = nameof(Changed);

    /// <summary>
    /// The connection a request was made on, so the change it causes can be
    /// left out of that same connection's own hub stream - it is already
    /// being redrawn from the HTTP response.
    /// </summary>
    public const string OriginHeader = "X-Live-Connection";
}
