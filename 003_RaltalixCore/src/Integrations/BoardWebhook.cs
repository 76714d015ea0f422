namespace Raltalix.Core.Integrations;

/// <summary>A board's webhook: where its notices go, in which format, for which events.</summary>
public class BoardWebhook
{
    public Guid Id { get; set; }
    public Guid BoardId { get; set; }
    public WebhookKind Kind { get; set; }
    public string Url { get; set; } = string.Empty;
    public List<WebhookEvent> Events { get; set; } = [];
    public bool Enabled { get; set; } = true;
    public DateTime CreatedAt { get; set; }
    public DateTime? LastSentAt { get; set; }
    public string? LastError { get; set; }
}

public record WebhookRequest(WebhookKind Kind, string Url, List<WebhookEvent> Events);

public record WebhookEventsRequest(List<WebhookEvent> Events);
