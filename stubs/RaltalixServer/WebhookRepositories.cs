/*
 * Stand-in for the app's API server: board webhooks and their outbox over the in-memory store.
 * A webhook is changed by id only on a board the person of the request owns. Publishing an event
 * queues one delivery for every enabled webhook of the board that asked for that event, its body
 * already written by WebhookMessages in the webhook's format; a test queues one ping for the one
 * webhook, whatever its events. WebhookSender, running beside the server, takes what is due and
 * POSTs it to the webhook's address, then records LastSentAt, or LastError with a later retry
 * (given up after MaxAttempts).
 */
using System.Text;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class WebhookRepository(Store store, ICurrentUserContext user, IClock clock) : IWebhookRepository
{
    public Task<List<BoardWebhook>> GetByBoardAsync(Guid boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Webhooks.Where(w => w.BoardId == boardId).OrderBy(w => w.CreatedAt).Select(Store.Copy).ToList());
    }

    public Task AddAsync(BoardWebhook webhook)
    {
        lock (store.Gate)
            store.Webhooks.Add(Store.Copy(webhook));
        return Task.CompletedTask;
    }

    public Task SetEnabledAsync(Guid webhookId, bool enabled)
    {
        lock (store.Gate)
            Owned(webhookId).Enabled = enabled;
        return Task.CompletedTask;
    }

    public Task SetEventsAsync(Guid webhookId, List<WebhookEvent> events)
    {
        lock (store.Gate)
            Owned(webhookId).Events = [.. events];
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Guid webhookId)
    {
        lock (store.Gate)
        {
            store.Webhooks.Remove(Owned(webhookId));
            store.WebhookQueue.RemoveAll(q => q.Delivery.WebhookId == webhookId);
        }
        return Task.CompletedTask;
    }

    public Task EnqueueTestAsync(Guid webhookId)
    {
        lock (store.Gate)
        {
            var webhook = Owned(webhookId);
            var board = store.Boards.First(b => b.Id == webhook.BoardId);
            var actor = store.User(user.UserId)?.Name;
            var text = L.T("Teste do Raltalix: os avisos do quadro chegam aqui.") + " (" + board.Name + ")";
            Queue(webhook, new WebhookPayload("Test", text, board.Id, board.Name, Guid.Empty, string.Empty, actor, null, clock.UtcNow));
        }
        return Task.CompletedTask;
    }

    public Task PublishAsync(Guid taskId, WebhookEvent ev, string? detail = null)
    {
        lock (store.Gate)
            if (store.Tasks.FirstOrDefault(t => t.Id == taskId) is { BoardId: { } boardId } task)
                Publish(boardId, ev, detail, task);
        return Task.CompletedTask;
    }

    public Task PublishBoardAsync(Guid boardId, WebhookEvent ev, string? detail = null)
    {
        lock (store.Gate)
            Publish(boardId, ev, detail, null);
        return Task.CompletedTask;
    }

    private void Publish(Guid boardId, WebhookEvent ev, string? detail, TaskItem? task)
    {
        var webhooks = store.Webhooks.Where(w => w.BoardId == boardId && w.Enabled && w.Events.Contains(ev)).ToList();
        if (webhooks.Count == 0 || store.Boards.FirstOrDefault(b => b.Id == boardId) is not { } board)
            return;
        var actor = store.User(user.UserId)?.Name;
        var title = task?.Title ?? string.Empty;
        var payload = new WebhookPayload(ev.ToString(), WebhookMessages.Text(ev, actor, title, board.Name, detail),
            board.Id, board.Name, task?.Id ?? Guid.Empty, title, actor, detail, clock.UtcNow);
        foreach (var webhook in webhooks)
            Queue(webhook, payload);
    }

    private void Queue(BoardWebhook webhook, WebhookPayload payload)
    {
        var now = clock.UtcNow;
        store.WebhookQueue.Add(new QueuedDelivery
        {
            Delivery = new WebhookDelivery(Guid.NewGuid(), webhook.Id, webhook.Kind, webhook.Url, WebhookMessages.Body(webhook.Kind, payload), 0),
            QueuedAt = now,
            DueAt = now,
        });
        store.WebhooksDue.Release();
    }

    private BoardWebhook Owned(Guid webhookId) =>
        store.Webhooks.FirstOrDefault(w => w.Id == webhookId
            && store.Boards.FirstOrDefault(b => b.Id == w.BoardId) is { } board && store.AccessTo(user.UserId, board) == AccessLevel.Owner)
        ?? throw new NotFoundException(L.T("Não encontrado."));
}

public sealed class WebhookDeliveryRepository(Store store, IClock clock) : IWebhookDeliveryRepository
{
    public const int MaxAttempts = 5;

    public Task<List<WebhookDelivery>> TakeDueAsync(int max)
    {
        lock (store.Gate)
        {
            var due = store.WebhookQueue.Where(q => !q.Taken && q.DueAt <= clock.UtcNow).OrderBy(q => q.DueAt).Take(max).ToList();
            foreach (var queued in due)
                queued.Taken = true;
            return Task.FromResult(due.Select(q => q.Delivery).ToList());
        }
    }

    public Task MarkSentAsync(Guid deliveryId)
    {
        lock (store.Gate)
            if (store.WebhookQueue.FirstOrDefault(q => q.Delivery.Id == deliveryId) is { } queued)
            {
                store.WebhookQueue.Remove(queued);
                if (store.Webhooks.FirstOrDefault(w => w.Id == queued.Delivery.WebhookId) is { } webhook)
                {
                    webhook.LastSentAt = clock.UtcNow;
                    webhook.LastError = null;
                }
            }
        return Task.CompletedTask;
    }

    public Task MarkFailedAsync(Guid deliveryId, string error, DateTime? nextAttempt)
    {
        lock (store.Gate)
            if (store.WebhookQueue.FirstOrDefault(q => q.Delivery.Id == deliveryId) is { } queued)
            {
                queued.Delivery = queued.Delivery with { Attempts = queued.Delivery.Attempts + 1 };
                if (store.Webhooks.FirstOrDefault(w => w.Id == queued.Delivery.WebhookId) is { } webhook)
                    webhook.LastError = error;
                if (nextAttempt is { } next && queued.Delivery.Attempts < MaxAttempts)
                {
                    queued.DueAt = next;
                    queued.Taken = false;
                }
                else
                    store.WebhookQueue.Remove(queued);
            }
        return Task.CompletedTask;
    }

    public Task PurgeAsync(DateTime before)
    {
        lock (store.Gate)
            store.WebhookQueue.RemoveAll(q => q.QueuedAt < before);
        return Task.CompletedTask;
    }
}

/// <summary>Sends what the queue has due, as soon as something is queued and every few seconds for the retries.</summary>
public sealed class WebhookSender(IServiceScopeFactory scopes, Store store, IClock clock, ILogger<WebhookSender> log) : BackgroundService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await store.WebhooksDue.WaitAsync(TimeSpan.FromSeconds(5), stoppingToken);
                using var scope = scopes.CreateScope();
                var deliveries = scope.ServiceProvider.GetRequiredService<IWebhookDeliveryRepository>();
                await deliveries.PurgeAsync(clock.UtcNow.AddDays(-1));
                foreach (var delivery in await deliveries.TakeDueAsync(20))
                    await SendAsync(deliveries, delivery, stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
            }
        }
    }

    private async Task SendAsync(IWebhookDeliveryRepository deliveries, WebhookDelivery delivery, CancellationToken stoppingToken)
    {
        // Tenta de novo em 1, 4, 9... minutos.
        var retry = clock.UtcNow.AddMinutes((delivery.Attempts + 1) * (delivery.Attempts + 1));
        try
        {
            using var content = new StringContent(delivery.Payload, Encoding.UTF8, "application/json");
            using var response = await Http.PostAsync(delivery.Url, content, stoppingToken);
            if (response.IsSuccessStatusCode)
                await deliveries.MarkSentAsync(delivery.Id);
            else
                await deliveries.MarkFailedAsync(delivery.Id, $"{(int)response.StatusCode} {response.ReasonPhrase}", retry);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !stoppingToken.IsCancellationRequested)
        {
            log.LogInformation("Webhook {Url}: {Error}", delivery.Url, ex.Message);
            await deliveries.MarkFailedAsync(delivery.Id, ex.Message, retry);
        }
    }
}
