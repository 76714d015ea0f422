using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Configuração de webhooks de automação na tela do board. Separado de ITaskService porque
/// este gerencia os webhooks, enquanto aquele trabalha exclusivamente com a task.
/// </summary>
public interface IWebhookService
{
    /// <summary>
    /// IWebhookService only manages configuration; events themselves go out through IWebhookOutbox.
    /// </summary>
    Task<List<BoardWebhook>> GetAsync(Guid boardId);
    Task<BoardWebhook> AddAsync(Guid boardId, WebhookRequest request);
    Task SetEnabledAsync(Guid webhookId, bool enabled);
    Task DeleteAsync(Guid webhookId);
    Task TestAsync(Guid webhookId);
}
