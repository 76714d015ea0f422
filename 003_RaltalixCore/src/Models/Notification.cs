using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

/// <summary>One entry of a person's inbox.</summary>
public class Notification
{
    public Guid Id { get; set; }
    public NotificationType Type { get; set; }
    public string Message { get; set; } = string.Empty;
    public bool IsRead { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid? TaskId { get; set; }
    public Guid? BoardId { get; set; }
    public Guid? ActorUserId { get; set; }
    public string? ActorName { get; set; }
    public DateTime? ActorPhotoUpdatedAt { get; set; }
}

/// <summary>Whether a type of notification reaches the inbox and the e-mail.</summary>
public record NotificationPreference(NotificationType Type, bool InApp, bool Email);

/// <summary>Someone to be told, with what mailing them takes.</summary>
public record NotificationRecipient(Guid UserId, string Name, string Email, string Language);
