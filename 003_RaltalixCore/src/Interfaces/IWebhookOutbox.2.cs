using Raltalix.Core.Integrations;

namespace Raltalix.Core.Interfaces;

/// <summary>Só a escrita da outbox — o que é preciso para publicar um evento, sem arrastar
/// consigo o CRUD inteiro de IWebhookRepository.</summary>
public interface IWebhookOutbox
{
    /// <summary>
    /// Publica o evento para todo webhook habilitado do board da tarefa.
    /// </summary>
    Task PublishAsync(Guid taskId, WebhookEvent ev, string? detail = null);
}
