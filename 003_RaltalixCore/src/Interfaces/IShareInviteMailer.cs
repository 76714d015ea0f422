using Raltalix.Core.Enums;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Mails somebody that something has been shared with them before they have an account (see docs/sharing.md). Behind
/// this door so tests never mail (G-163).
/// </summary>
public interface IShareInviteMailer
{
    /// <summary>Sends one mail. Like the notification mailer (G-067), it never fails: no configured server is a no-op,
    /// and the share stands whether or not anything could be sent.</summary>
    void Send(string email, string inviterName, ShareResourceType resourceType, string resourceName);
}
