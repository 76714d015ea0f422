namespace Raltalix.Core.Integrations;

/// <summary>What an event looks like on the wire.</summary>
public enum WebhookKind { Slack, Teams, Discord, Json }

/// <summary>What gets sent.</summary>
public enum WebhookEvent
{
    /// <summary>
    /// Each event is rendered in the shape its WebhookKind asks for.
    /// </summary>
    TaskCreated,
    TaskMoved,
    TaskCompleted,
    TaskCommented
}
