/*
 * Picks which chat-service or plain JSON payload format a webhook uses.
 */
namespace Raltalix.Core.Integrations;

public enum WebhookKind
{
    Slack,
    Teams,
    Discord,
    Json
}
