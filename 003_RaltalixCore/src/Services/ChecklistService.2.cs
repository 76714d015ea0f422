// ==========================================
// RALTALIX CORE - checklist service
// ==========================================

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

/// <summary>
/// Manages the checklist items of a task. Each change runs inside `_unitOfWork.ExecuteAsync` and
/// follows the same order: it validates the input, writes through the checklist repository, adds an
/// activity log entry, and finally signals `_changeFeed` for the owning task. Reads go straight to
/// the repository without a unit of work. A rename to the same text, or a done-state that is
/// already set, returns early with no write, log entry or feed event.
/// </summary>
public class ChecklistService : IChecklistService
{
    private IChecklistRepository _items;
    private IActivityLogRepository _activityLog;
    private IUnitOfWork _unitOfWork;
    private IChangeFeed _changeFeed;
    public const int MaxTextLength = 500;
    public const int MaxItems = 100;

    public ChecklistService(IChecklistRepository items, IActivityLogRepository activityLog, IUnitOfWork unitOfWork, IChangeFeed changeFeed)
    {
        _items = items;

        _activityLog = activityLog;

        _unitOfWork = unitOfWork;
        _changeFeed = changeFeed;
    }

    public Task<List<ChecklistItem>> GetAsync(Guid taskId) => _items.GetByTaskAsync(taskId);

    public Task<ChecklistItem> AddAsync(Guid taskId, string text) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The text is validated before the count check, so blank text fails even on a full
            // checklist.
            var item = new ChecklistItem { TaskId = taskId, Text = RequireText(text) };
            // The limit counts every existing item of the task, so with 100 items the next add
            // throws and nothing is saved.
            if ((await _items.GetByTaskAsync(taskId)).Count >= MaxItems)
                throw new DomainException(L.T("O checklist já tem {0} itens.", MaxItems));
            await _items.AddAsync(item);
            await LogAsync(taskId, "ChecklistItemAdded", L.T("Item adicionado ao checklist: {0}", item.Text));
            await _changeFeed.TaskChangedAsync(taskId);
            return item;
        });

    public Task RenameAsync(Guid itemId, string text) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var item = await GetItemAsync(itemId);
            var newText = RequireText(text);
            // The comparison uses the trimmed text, so renaming "Buy milk" to "  Buy milk "
            // changes nothing.
            if (newText == item.Text) return;
            await _items.RenameAsync(itemId, newText);
            // `item` was loaded before the rename, so `item.Text` still holds the old text and the
            // log reads old → new.
            await LogAsync(item.TaskId, "ChecklistItemEdited", L.T("Item do checklist renomeado: {0} → {1}", item.Text, newText));
            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    public Task SetDoneAsync(Guid itemId, bool done) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var item = await GetItemAsync(itemId);
            if (item.IsDone == done) return;
            await _items.SetDoneAsync(itemId, done);
            await LogAsync(item.TaskId, done ? "ChecklistItemDone" : "ChecklistItemReopened",
                done ? L.T("Item do checklist concluído: {0}", item.Text) : L.T("Item do checklist reaberto: {0}", item.Text));
            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    public Task DeleteAsync(Guid itemId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The item is loaded before deletion so that a missing id throws, and so its task id
            // and text are still available for the log and feed.
            var item = await GetItemAsync(itemId);
            await _items.DeleteAsync(itemId);
            await LogAsync(item.TaskId, "ChecklistItemRemoved", L.T("Item removido do checklist: {0}", item.Text));
            await _changeFeed.TaskChangedAsync(item.TaskId);
        });

    /// <summary>
    /// A missing item becomes a `DomainException`, so callers never receive null.
    /// </summary>
    private async Task<ChecklistItem> GetItemAsync(Guid itemId) =>
        await _items.GetByIdAsync(itemId) ?? throw new DomainException(L.T("Item do checklist não encontrado."));

    private static string RequireText(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) throw new DomainException(L.T("O item precisa de um texto."));
        // Length is checked after trimming: 500 characters plus surrounding spaces pass, while 501
        // non-space characters throw.
        var clean = text.Trim();
        if (clean.Length > MaxTextLength) throw new DomainException(L.T("O item pode ter até {0} caracteres.", MaxTextLength));
        return clean;
    }

    private Task LogAsync(Guid taskId, string eventType, string description) =>
        _activityLog.AddAsync(new ActivityLogEntry { TaskId = taskId, EventType = eventType, Description = description });
}
