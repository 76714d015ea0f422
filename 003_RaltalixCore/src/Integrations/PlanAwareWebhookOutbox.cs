using Raltalix.Core.Interfaces;
using Raltalix.Core.Plans;

namespace Raltalix.Core.Integrations;

/// <summary>Envolve o outbox de webhooks: o aviso só é publicado quando o plano libera a tarefa.</summary>
public sealed class PlanAwareWebhookOutbox(IWebhookOutbox inner, PlanService plans) : IWebhookOutbox
{
    public async Task PublishAsync(Guid taskId, WebhookEvent ev, string? detail = null)
    {
        if (await plans.TaskUnlockedAsync(taskId))
            await inner.PublishAsync(taskId, ev, detail);
    }
}
