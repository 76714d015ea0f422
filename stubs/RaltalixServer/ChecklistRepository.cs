/*
 * Stand-in for the app's API server: checklist items over the in-memory store, for Core's
 * ChecklistService. An item is reached through its task, so a task the person cannot see has no
 * checklist to read, and one they may only view none to change. A new item goes last; ticking
 * records when and by whom.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class ChecklistRepository(Store store, ICurrentUserContext user, IClock clock) : IChecklistRepository
{
    /// <summary>Open items first in their order, then the done ones.</summary>
    public Task<List<ChecklistItem>> GetByTaskAsync(Guid taskId)
    {
        lock (store.Gate)
        {
            RequireTask(taskId);
            return Task.FromResult(store.ChecklistItems.Where(i => i.TaskId == taskId)
                .OrderBy(i => i.DoneAt is not null).ThenBy(i => i.Position).Select(Store.Copy).ToList());
        }
    }

    public Task<ChecklistItem?> GetByIdAsync(Guid itemId)
    {
        lock (store.Gate)
            return Task.FromResult(Find(itemId) is { } item ? Store.Copy(item) : null);
    }

    /// <summary>Fills in the new item (the caller returns the same object).</summary>
    public Task AddAsync(ChecklistItem item)
    {
        lock (store.Gate)
        {
            store.RequireChange(user.UserId, RequireTask(item.TaskId));
            item.Id = Guid.NewGuid();
            item.Position = store.ChecklistItems.Where(i => i.TaskId == item.TaskId).Select(i => i.Position + 1).DefaultIfEmpty(0).Max();
            item.CreatedAt = clock.UtcNow;
            store.ChecklistItems.Add(Store.Copy(item));
        }
        return Task.CompletedTask;
    }

    public Task RenameAsync(Guid itemId, string text) => Change(itemId, i => i.Text = text);

    public Task SetDoneAsync(Guid itemId, bool done) => Change(itemId, i =>
    {
        i.DoneAt = done ? clock.UtcNow : null;
        i.DoneByUserId = done ? user.UserId : null;
    });

    public Task DeleteAsync(Guid itemId) => Change(itemId, i => store.ChecklistItems.Remove(i));

    private ChecklistItem? Find(Guid itemId) =>
        store.ChecklistItems.FirstOrDefault(i => i.Id == itemId
            && store.Tasks.FirstOrDefault(t => t.Id == i.TaskId) is { } task && store.CanSee(user.UserId, task));

    private TaskItem RequireTask(Guid taskId)
    {
        if (store.Tasks.FirstOrDefault(t => t.Id == taskId) is not { } task || !store.CanSee(user.UserId, task))
            throw new NotFoundException(L.T("Tarefa não encontrada."));
        return task;
    }

    private Task Change(Guid itemId, Action<ChecklistItem> change)
    {
        lock (store.Gate)
        {
            var item = Find(itemId) ?? throw new NotFoundException(L.T("Item do checklist não encontrado."));
            store.RequireChange(user.UserId, RequireTask(item.TaskId));
            change(item);
        }
        return Task.CompletedTask;
    }
}
