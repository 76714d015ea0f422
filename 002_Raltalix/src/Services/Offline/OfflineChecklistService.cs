/*
 * Wraps the HTTP checklist service so checklist edits survive a lost connection: each change is
 * sent through _inner first, and on ServerUnavailableException it is written into the cached lists in
 * _store and queued as an OfflineOperation. Reads go through OfflineRead with the per-task cache key,
 * except for tasks still pending in _store, whose cached list is returned as is. Every server outcome
 * is recorded on _state with ReportOnline or ReportOffline, and every local change ends with
 * _state.NotifyChanged. Items and tasks that exist only locally skip the server, and their queued
 * operations are merged or cancelled instead.
 */
using Raltalix.Client;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Services.Offline;

/// <summary>Checklist com cache e fila offline — leituras consultam o cache e as alterações são enfileiradas.</summary>
public sealed class OfflineChecklistService : IChecklistService
{
    private readonly HttpChecklistService _inner;
    private readonly OfflineStore _store;
    private readonly OfflineState _state;

    public OfflineChecklistService(HttpChecklistService inner, OfflineStore store, OfflineState state)
    {
        _inner = inner;
        _store = store;
        _state = state;
    }

    /// <summary>
    /// This is the only place the per-task cache key is built, and reads, writes and count updates
    /// all share it.
    /// </summary>
    private static string Key(Guid taskId) => OfflineRead.Checklist(taskId);

    public Task<List<ChecklistItem>> GetAsync(Guid taskId)
    {
        // Tarefa nova (criada offline): o cache é a verdade. Consultar o servidor
        // dispararia o fallback "?? new List<>()" e apagaria os itens informados
        // antes da primeira sincronização.
        if (_store.IsPending(taskId))
            return Task.FromResult(_store.Get<List<ChecklistItem>>(Key(taskId)) ?? new List<ChecklistItem>());
        // Other tasks use OfflineRead with a server fetch and an empty list as the fallback.
        return OfflineRead.GetAsync(_store, _state, Key(taskId), () => _inner.GetAsync(taskId), () => new List<ChecklistItem>());
    }

    public async Task<ChecklistItem> AddAsync(Guid taskId, string text)
    {
        // A task still pending in _store has no server copy, so the server call is skipped and the
        // item is only created locally.
        if (!_store.IsPending(taskId))
        {
            try
            {
                var online = await _inner.AddAsync(taskId, text);
                _state.ReportOnline();
                return online;
            }
            catch (ServerUnavailableException ex) { _state.ReportOffline(ex); }
        }

        // Position is the current cached count, so the new item goes at the end: with three cached
        // items it gets Position 3.
        var list = _store.Get<List<ChecklistItem>>(Key(taskId)) ?? new List<ChecklistItem>();
        var item = new ChecklistItem
        {
            Id = Guid.NewGuid(),
            TaskId = taskId,
            Text = text.Trim(),
            Position = list.Count,
            CreatedAt = DateTime.UtcNow,
        };
        _store.Set(Key(taskId), list.Append(item).ToList());
        // Counts are refreshed after the list is stored, because UpdateCounts rereads the cache.
        UpdateCounts(taskId);

        _store.Enqueue(new OfflineOperation
        {
            Kind = OfflineOperationKind.ChecklistAdd,
            TaskId = taskId, ItemId = item.Id, Text = item.Text,
            Description = L.T("Adicionar \"{0}\" ao checklist", item.Text),
        });
        _state.NotifyChanged();
        return item;
    }

    public async Task SetDoneAsync(Guid itemId, bool done)
    {
        // Item de tarefa nova (criada offline): vai direto para a fila.
        if (!_store.IsPending(itemId) && !IsInPendingTask(itemId))
        {
            // The server is skipped when the item itself is pending or its parent task is pending.
            try
            {
                await _inner.SetDoneAsync(itemId, done);
                _state.ReportOnline();
                return;
            }
            catch (ServerUnavailableException ex) { _state.ReportOffline(ex); }
        }

        // The local path needs the cached item to find its task, so an item missing from every
        // cached list cannot be changed and the call fails with a new offline error.
        var item = FindItem(itemId)
            ?? throw new ServerUnavailableException(L.T("Sem conexão, e este checklist não está guardado no aparelho."), null);
        _store.UpdateAll<List<ChecklistItem>>(Key(item.TaskId), list =>
        {
            // Checking stamps the current UTC time, and unchecking clears DoneAt.
            foreach (var it in list.Where(i => i.Id == itemId)) it.DoneAt = done ? DateTime.UtcNow : null;
            return list;
        });
        UpdateCounts(item.TaskId);
        // Each toggle queues its own operation, and earlier toggles of the same item stay in the
        // queue.
        _store.Enqueue(new OfflineOperation
        {
            Kind = OfflineOperationKind.ChecklistSetDone,
            TaskId = item.TaskId, ItemId = itemId, Done = done,
            Description = (done ? L.T("Marcar") : L.T("Desmarcar")) + " \"" + item.Text + "\"",
        });
        _state.NotifyChanged();
    }

    private bool IsInPendingTask(Guid itemId)
    {
        var item = FindItem(itemId);
        return item != null && _store.IsPending(item.TaskId);
    }

    private void UpdateCounts(Guid taskId)
    {
        var items = _store.Get<List<ChecklistItem>>(Key(taskId)) ?? new List<ChecklistItem>();
        // Counts come from the whole cached checklist: with 2 of 5 items done, ChecklistDone
        // becomes 2 and ChecklistTotal becomes 5.
        _store.UpdateAll<List<TaskItem>>("tasks:", list =>
        {
            foreach (var task in list.Where(t => t.Id == taskId))
            {
                task.ChecklistDone = items.Count(i => i.IsDone);
                task.ChecklistTotal = items.Count;
            }
            return list;
        });
    }

    public async Task RenameAsync(Guid itemId, string text)
    {
        text = text.Trim();
        // O item pode estar na lista temporária (criado offline).
        var item = FindItem(itemId);
        // For an item not yet synced, the queued ChecklistAdd is edited in place, so a single add
        // with the final text reaches the server.
        if (_store.IsPending(itemId))
        {
            // Item ainda não sincronizado: o nome novo segue na própria operação de inclusão.
            _store.UpdateFirst(o => o.Kind == OfflineOperationKind.ChecklistAdd && o.ItemId == itemId, o => o.Text = text);
        }
        else
        {
            // When the server accepts the rename, the method returns without touching the cache or
            // calling NotifyChanged.
            if (await TryOnlineAsync(() => _inner.RenameAsync(itemId, text)))
                return;

            // Um rename pendente do mesmo item é substituído.
            _store.RemoveWhere(o => o.Kind == OfflineOperationKind.ChecklistRename && o.ItemId == itemId);
            _store.Enqueue(new OfflineOperation
            {
                Kind = OfflineOperationKind.ChecklistRename,
                TaskId = item?.TaskId ?? Guid.Empty,
                ItemId = itemId,
                Text = text,
                Description = L.T("Renomear \"{0}\" no checklist", item?.Text ?? text),
            });
        }
        // On both offline paths the cached copy is renamed only if the item was found, although
        // the operation is queued either way.
        if (item != null)
            _store.UpdateAll<List<ChecklistItem>>(Key(item.TaskId), list =>
            {
                foreach (var it in list.Where(i => i.Id == itemId)) it.Text = text;
                return list;
            });
        _state.NotifyChanged();
    }

    public async Task DeleteAsync(Guid itemId)
    {
        var item = FindItem(itemId);
        if (_store.IsPending(itemId))
        {
            // Create+Delete do mesmo item cancelam na fila.
            _store.RemoveWhere(o => o.ItemId == itemId);
        }
        else
        {
            // As with rename, a server success returns right away and leaves the cache untouched.
            if (await TryOnlineAsync(() => _inner.DeleteAsync(itemId)))
                return;

            // Pendências de marcação/renomeação do item removido deixam de valer.
            _store.RemoveWhere(o => o.ItemId == itemId && (o.Kind == OfflineOperationKind.ChecklistSetDone || o.Kind == OfflineOperationKind.ChecklistRename));
            _store.Enqueue(new OfflineOperation
            {
                Kind = OfflineOperationKind.ChecklistDelete,
                TaskId = item?.TaskId ?? Guid.Empty,
                ItemId = itemId,
                Description = L.T("Apagar \"{0}\" do checklist", item?.Text ?? L.T("item")),
            });
        }
        // The item is removed from the cache and the counts are refreshed on both offline paths
        // whenever the item was cached.
        if (item != null)
        {
            _store.UpdateAll<List<ChecklistItem>>(Key(item.TaskId), list =>
            {
                list.RemoveAll(i => i.Id == itemId);
                return list;
            });
            UpdateCounts(item.TaskId);
        }
        _state.NotifyChanged();
    }

    /// <summary>
    /// This scans every cached checklist under the "checklist:" prefix, takes the first item whose
    /// id matches, and returns null when there is no match.
    /// </summary>
    private ChecklistItem? FindItem(Guid itemId) =>
        _store.GetAll<List<ChecklistItem>>("checklist:").SelectMany(i => i).FirstOrDefault(i => i.Id == itemId);

    private async Task<bool> TryOnlineAsync(Func<Task> action)
    {
        // Only ServerUnavailableException counts as being offline, and any other exception
        // propagates to the caller.
        try { await action(); _state.ReportOnline(); return true; }
        catch (ServerUnavailableException ex) { _state.ReportOffline(ex); return false; }
    }
}
