using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Mails a recipient what the inbox already says. Behind this door so tests never mail, and so anything that cannot
/// send — no server configured — omits it: the inbox is the notice (see docs/notifications.md).
/// </summary>
public interface INotificationMailer
{
    /// <summary>Sends one mail. Never fails toward its caller — omitting is silence, not an error — so it may run
    /// without touching the transaction that stored the notice (G-067). <paramref name="message"/> is the resolved
    /// text (docs/localization.md).
    /// </summary>
    void Send(NotificationRecipient recipient, NotificationType type, string message);
}
