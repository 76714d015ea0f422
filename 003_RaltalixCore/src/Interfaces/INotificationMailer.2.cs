/*
 * Sends one message to a notification recipient; it returns nothing, not even a Task.
 */
namespace Raltalix.Core.Interfaces;

using Raltalix.Core.Models;

public interface INotificationMailer
{
    void Send(NotificationRecipient recipient, string message);
}
