/*
 * Fixes the string names that both ends of the live connection must agree on: the hub route, each
 * message name and the header that carries the originating connection.
 */
namespace Raltalix.Core.Api;

/// <summary>
/// The hub path, message names and header the live connection uses.
/// </summary>
public static class LiveContract
{
    public const string HubPath = "v1/live";
    public const string Notified = "Notified";
    public const string NotificationsRead = "NotificationsRead";
    public const string Resync = "Resync";
    public const string Changed = "Changed";
    public const string Typing = "Typing";
    public const string OriginHeader = "X-Live-Connection";
}
