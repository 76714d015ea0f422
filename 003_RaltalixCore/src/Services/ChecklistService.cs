/*
 * Manages the checklist items of a single task. Each change runs through the unit of work: it
 * loads the item (or counts the task's items), validates the trimmed text, writes through the
 * repository, adds a history entry to the task, and announces the task on the change feed. A
 * change that leaves the text or done state as it was returns early, with no write, history entry
 * or notice. Webhooks are optional and fire only for added items and for items marked done.
 */
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Integrations;
using Raltalix.Core.Models;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Services;

/// <summary>
/// Checklist de uma tarefa: itens com feito/reaberto, renomeados e removidos, e
/// registrados no histórico da tarefa.
/// </summary>
public class ChecklistService : IChecklistService
{
    /// <summary>Tamanho máximo do texto de um item.</summary>
    public const int MaxTextLength = 500;

    /// <summary>Quantidade máxima de itens de um checklist.</summary>
    public const int MaxItems = 100;

    private readonly IChecklistRepository _items;
    private readonly IActivityLogRepository _activityLog;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IChangeFeed _changeFeed;
    private readonly IWebhookOutbox? _webhooks;

    public ChecklistService(
        IChecklistRepository items,
        IActivityLogRepository activityLog,
        IUnitOfWork unitOfWork,
        IChangeFeed changeFeed,
        IWebhookOutbox? webhooks = null)
    {
        _items = items;
        _activityLog = activityLog;
        _unitOfWork = unitOfWork;
        _changeFeed = changeFeed;
        _webhooks = webhooks;
    }

    public Task<List<ChecklistItem>> GetAsync(Guid taskId) => _items.GetByTaskAsync(taskId);

    public Task<ChecklistItem> AddAsync(Guid taskId, string text) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The text is validated before the count, so blank or overlong text raises first;
            // adding the 101st item raises DomainException.
            var item = new ChecklistItem { TaskId = taskId, Text = RequireText(text) };
            if ((await _items.GetByTaskAsync(taskId)).Count >= MaxItems)
                throw new DomainException(L.T("O checklist já tem {0} itens.", MaxItems));
            await _items.AddAsync(item);

            await LogAsync(taskId, "ChecklistItemAdded", L.T("Item adicionado ao checklist: {0}", item.Text));
            if (_webhooks is not null)
                await _webhooks.PublishAsync(taskId, WebhookEvent.ChecklistItemAdded, item.Text);
            await _changeFeed.TaskChangedAsync(taskId);
            return item;
        });

    public Task RenameAsync(Guid itemId, string text) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var item = await GetItemAsync(itemId);
            var newText = RequireText(text);
            // Compared after trimming, so "Buy milk " against a stored "Buy milk" is a no-op.
            if (newText == item.Text) return;
            await _items.RenameAsync(itemId, newText);
            await LogAsync(item.TaskId, "ChecklistItemEdited",
                L.T("Item do checklist renomeado: {0} → {1}", item.Text, newText));
            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    public Task SetDoneAsync(Guid itemId, bool done) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var item = await GetItemAsync(itemId);
            // Setting the state the item already has returns early, so repeated calls do not log
            // twice.
            if (item.IsDone == done) return;
            await _items.SetDoneAsync(itemId, done);

            await LogAsync(item.TaskId,
                done ? "ChecklistItemDone" : "ChecklistItemReopened",
                done ? L.T("Item do checklist concluído: {0}", item.Text)
                     : L.T("Item do checklist reaberto: {0}", item.Text));
            // Reopening is only logged; only completion raises a webhook.
            if (done && _webhooks is not null)
                await _webhooks.PublishAsync(item.TaskId, WebhookEvent.ChecklistItemDone, item.Text);
            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    public Task DeleteAsync(Guid itemId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The item is loaded before deletion so that its text and TaskId are still available
            // for the history entry and notice.
            var item = await GetItemAsync(itemId);
            await _items.DeleteAsync(itemId);

            await LogAsync(item.TaskId, "ChecklistItemRemoved", L.T("Item removido do checklist: {0}", item.Text));

            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    private async Task<ChecklistItem> GetItemAsync(Guid itemId) =>
        await _items.GetByIdAsync(itemId)
        ?? throw new DomainException(L.T("Item do checklist não encontrado."));

    /// <summary>Aplica a sanitização e a validação do texto de um item.</summary>
    private static string RequireText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new DomainException(L.T("O item precisa de um texto."));
        var trimmed = text.Trim();
        // Length is checked after trimming, so 500 characters plus surrounding spaces are
        // accepted.
        if (trimmed.Length > MaxTextLength)
            throw new DomainException(L.T("O item pode ter até {0} caracteres.", MaxTextLength));
        return trimmed;
    }

    private Task LogAsync(Guid taskId, string eventType, string description) =>
        _activityLog.AddAsync(new ActivityLogEntry
        {
            TaskId = taskId,
            EventType = eventType,
            Description = description
        });
}
