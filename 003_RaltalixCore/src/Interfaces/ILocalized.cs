namespace Raltalix.Core.Interfaces;

/// <summary>Where a push message is delivered: the registered device and the language to phrase it in.</summary>
public record PushTarget(Guid DeviceId, string Token, string? AppVersion, string? Language);

/// <summary>
/// A queued push message for a device on a given platform.
/// TaskId and BoardId name the message's subject so a client can open it on receipt; they stay null for messages
/// with no task or board context. Type names the notification's kind.
/// </summary>
public record PushDelivery(Guid Id, Guid DeviceId, PushPlatform Platform, string Token, int Attempts, Guid NotificationId, string Message, Guid? TaskId, Guid? BoardId, Enums.NotificationType? Type = null, string? AppVersion = null);

/// <summary>A queued webhook delivery — the payload rendered at notify time, so a retry sends the same bytes.</summary>
public record WebhookDelivery(Guid Id, Guid WebhookId, Integrations.WebhookKind Kind, string Url, string Payload, int Attempts);
