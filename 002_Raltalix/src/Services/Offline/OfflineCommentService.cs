/*
 * Wraps the HTTP comment client so that comment reads and writes keep working without a
 * connection. Reads go through OfflineRead with a cache key per task. Writes try the server first.
 * On ServerUnavailableException, a write adds a temporary card to the cached list and enqueues an
 * OfflineOperation for later sync. After each server attempt, OfflineState gets ReportOnline or
 * ReportOffline, and after local cache or queue changes it gets NotifyChanged. Pinning and
 * reactions only report the outage and then throw, while typing errors are swallowed.
 */
using Raltalix.Client;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Services.Offline;

/// <summary>Comentários — toda a promessa, num lugar só.
/// Sem internet, comentar, editar e apagar viram operações na fila, que
/// sincronizam quando a conexão volta. Comentário com arquivo precisa de
/// internet ou vai para a fila com os arquivos guardados. Fixar e reagir
/// exigem conexão.</summary>
public sealed class OfflineCommentService(HttpCommentService inner, OfflineStore store, OfflineState state)
    : ICommentService
{
    private readonly HttpCommentService _inner = inner;
    private readonly OfflineStore _store = store;
    private readonly OfflineState _state = state;

    /// <summary>
    /// This is the single source of the cache key for a task's comment list, and every read,
    /// prepend and update below uses it so they all reach the same entry.
    /// </summary>
    private static string Key(Guid taskId) => OfflineRead.Comments(taskId);

    // no banco, a página começa pelo MAIS RECENTE: sem segurar mais página
    // no cache do que a lista usa, vemos a pilha que estava na tela quando
    // a internet caiu — e não só a página 1.
    public Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50)
        => before is not null
            ? _inner.GetAsync(taskId, before, limit)
            : _store.IsPending(taskId)
                // task ainda pendente na fila: o servidor não a conhece,
                // então a lista sai direto do cache.
                ? Task.FromResult(_store.Get<List<TaskComment>>(Key(taskId)) ?? [])
                : OfflineRead.GetAsync(
                    _store, _state, Key(taskId),
                    () => _inner.GetAsync(taskId, null, limit),
                    () => []);

    public async Task<TaskComment> AddAsync(
        Guid taskId, string body, bool withAttachments = false, Guid? replyToId = null)
    {
        // A comment with files never falls back to the queue here: the outage is reported and
        // rethrown with a user message, and QueueWithFilesAsync is the separate queued path.
        // Errors other than ServerUnavailableException propagate unchanged.
        if (withAttachments)
            try
            {
                var created = await _inner.AddAsync(taskId, body, true, replyToId);
                _state.ReportOnline();
                return created;
            }
            catch (ServerUnavailableException exception)
            {
                _state.ReportOffline(exception);
                throw new ServerUnavailableException(L.T(
                    "Sem conexão. Comentários com arquivo precisam de internet."), null);
            }

        // Comments on a task that is still pending skip the online attempt and go straight to the
        // queue.
        if (!_store.IsPending(taskId))
            try
            {
                var created = await _inner.AddAsync(taskId, body, false, replyToId);
                _state.ReportOnline();
                return created;
            }
            catch (ServerUnavailableException exception)
            {
                _state.ReportOffline(exception);
                // cai pro jeito offline.
            }

        // qualquer outro erro (sem autorização, validação…) é a resposta:
        // não inventa comentário de mentira na tela.
        if (string.IsNullOrWhiteSpace(body))
            throw new DomainException(L.T("O comentário precisa de texto."));

        // The blank-text check runs only on this offline path, and online adds leave validation to
        // the server. The temporary Id becomes the queued ItemId, which is how later edits and
        // deletes find the comment as pending.
        var temp = new TaskComment
        {
            Id = Guid.NewGuid(),
            TaskId = taskId,
            AuthorName = L.T("Você (enviando…)"),
            Body = body.Trim(),
            CreatedAt = DateTime.UtcNow,
            ReplyToId = replyToId,
        };

        // Prepend keeps the newest comment first, matching the order of the first page, and a
        // missing cache entry starts a new list.
        _store.Set(Key(taskId), (_store.Get<List<TaskComment>>(Key(taskId)) ?? []).Prepend(temp).ToList());
        _store.Enqueue(new OfflineOperation
        {
            Kind = OfflineOperationKind.CommentAdd,
            TaskId = taskId,
            ItemId = temp.Id,
            Text = temp.Body,
            ReplyToId = replyToId,
            Description = $"Comentar \"{Short(temp.Body)}\"",
        });
        _state.NotifyChanged();
        return temp;
    }

    /// <summary>Comentário com arquivo guardado (sincroniza com os bytes de
    /// verdade no retorno).</summary>
    public async Task<TaskComment> QueueWithFilesAsync(
        Guid taskId, string body, IReadOnlyList<OfflineFile> files)
    {
        // Files are saved before anything is queued, so the operation carries the results of
        // OfflineFiles.SaveAsync.
        var stored = await OfflineFiles.SaveAsync(files);

        body = body.Trim();
        // o que a tela mostra na espera: o texto e os nomes dos arquivos.
        var shown = string.Join("\n", new[] { body }.Where(b => b.Length > 0)
            .Concat(stored.Select(f => $"📎 {f.Name}")));

        // Example: body "ok" with files a.pdf and b.png is shown as "ok\n📎 a.pdf\n📎 b.png". A
        // blank body is dropped by the Where, which leaves only the file lines, and the queued
        // Text keeps only the trimmed body.
        var temp = new TaskComment
        {
            Id = Guid.NewGuid(),
            TaskId = taskId,
            AuthorName = L.T("Você (enviando…)"),
            Body = shown,
            CreatedAt = DateTime.UtcNow,
        };

        _store.Set(Key(taskId), (_store.Get<List<TaskComment>>(Key(taskId)) ?? []).Prepend(temp).ToList());
        // With a blank body, the description previews the file names joined by commas instead.
        _store.Enqueue(new OfflineOperation
        {
            Kind = OfflineOperationKind.CommentWithFiles,
            TaskId = taskId,
            ItemId = temp.Id,
            Text = body,
            Files = stored,
            Description = $"Comentar \"{Short(body.Length > 0 ? body : string.Join(", ", stored.Select(f => f.Name)))}\"",
        });
        _state.NotifyChanged();
        return temp;
    }

    public async Task EditAsync(Guid commentId, string body)
    {
        // Trimming first makes a whitespace-only body fail before any server or queue work.
        body = body.Trim();
        if (string.IsNullOrWhiteSpace(body))
            throw new DomainException(L.T("O comentário precisa de texto."));

        // The comment is looked up before any change so that its task is known for the queue and
        // the cache, and the result is null when no cached list holds it.
        var comment = FindComment(commentId);

        // ainda não foi (ou está indo) para o servidor? edita o cartão aqui.
        if (_store.IsPending(commentId))
        {
            // Rewrites the text of the queued add, so sync sends the edited body and no separate
            // edit operation is queued.
            _store.UpdateFirst(
                o => (o.Kind is OfflineOperationKind.CommentAdd or OfflineOperationKind.CommentWithFiles)
                     && o.ItemId == commentId,
                o => o.Text = body);
        }
        else if (!await TryOnlineAsync(() => _inner.EditAsync(commentId, body)))
        {
            // cada repasse do mesmo comentário substitui o anterior.
            _store.RemoveWhere(o => o.Kind == OfflineOperationKind.CommentEdit && o.ItemId == commentId);
            // When the comment is not cached, TaskId falls back to Guid.Empty.
            _store.Enqueue(new OfflineOperation
            {
                Kind = OfflineOperationKind.CommentEdit,
                TaskId = comment?.TaskId ?? Guid.Empty,
                ItemId = commentId,
                Text = body,
                Description = L.T("Editar o comentário \"{0}\"", Short(body)),
            });
        }
        else
        {
            // A successful online edit returns here and leaves the cached list and the change
            // notification untouched.
            return;
        }

        // Both the pending and the queued paths update every matching cached entry and stamp
        // EditedAt with the current UTC time.
        if (comment is not null)
            _store.UpdateAll<List<TaskComment>>(Key(comment.TaskId),
                list =>
                {
                    foreach (var c in list.Where(c => c.Id == commentId))
                    {
                        c.Body = body;
                        c.EditedAt = DateTime.UtcNow;
                    }

                    return list;
                });

        _state.NotifyChanged();
    }

    public async Task DeleteAsync(Guid commentId)
    {
        var comment = FindComment(commentId);

        // ainda não foi para o servidor: some e a edição na fila morre
        // junto (editar o que vai ser apagado não faz sentido nenhum).
        if (_store.IsPending(commentId))
        {
            _store.RemoveWhere(o => o.ItemId == commentId); // add, com arquivos ou edição
        }
        else if (!await TryOnlineAsync(() => _inner.DeleteAsync(commentId)))
        {
            // Queued edits are dropped because the delete supersedes them, and the description
            // previews an empty body when the comment is not cached.
            _store.RemoveWhere(o => o.Kind == OfflineOperationKind.CommentEdit && o.ItemId == commentId);
            _store.Enqueue(new OfflineOperation
            {
                Kind = OfflineOperationKind.CommentDelete,
                TaskId = comment?.TaskId ?? Guid.Empty,
                ItemId = commentId,
                Description = L.T("Apagar o comentário \"{0}\"", Short(comment?.Body ?? "")),
            });
        }
        else
        {
            // A successful online delete returns here without changing the cached list.
            return;
        }

        if (comment is not null)
            _store.UpdateAll<List<TaskComment>>(Key(comment.TaskId),
                list =>
                {
                    // In both the pending and the queued cases, the card disappears from the
                    // cached list at once.
                    list.RemoveAll(c => c.Id == commentId);
                    return list;
                });

        _state.NotifyChanged();
    }

    /// <summary>
    /// Revisions have no cache, so this always calls the server.
    /// </summary>
    public Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId) => _inner.GetRevisionsAsync(commentId);

    public async Task TypingAsync(Guid taskId)
    {
        // Outage, authorization and domain errors are swallowed without touching OfflineState, and
        // any other exception propagates.
        try { await _inner.TypingAsync(taskId); }
        catch (Exception exception) when (exception is ServerUnavailableException
            or UnauthorizedAccessException or DomainException) { /* sem indicador nessa rodada */ }
    }

    /// <summary>
    /// Pinned comments use their own cache key, separate from the comment pages.
    /// </summary>
    public Task<List<TaskComment>> GetPinnedAsync(Guid taskId)
        => OfflineRead.GetAsync(
            _store, _state, $"pinned-comments:{taskId}",
            () => _inner.GetPinnedAsync(taskId),
            () => []);

    public async Task<TaskComment> SetPinnedAsync(Guid commentId, bool pinned)
    {
        try
        {
            var updated = await _inner.SetPinnedAsync(commentId, pinned);
            _state.ReportOnline();
            return updated;
        }
        catch (ServerUnavailableException exception)
        {
            _state.ReportOffline(exception);
            // The outage becomes a DomainException with a retry message, so callers never receive
            // the offline error type from pinning.
            throw new DomainException(L.T("Sem conexão: tente de novo quando a internet voltar."));
        }
    }

    public async Task<TaskComment> ToggleReactionAsync(Guid commentId, string emoji)
    {
        TaskComment updated;
        try
        {
            updated = await _inner.ToggleReactionAsync(commentId, emoji);
            _state.ReportOnline();
        }
        catch (ServerUnavailableException exception)
        {
            _state.ReportOffline(exception);
            throw new DomainException(L.T("Sem conexão: reaja de novo quando a internet voltar."));
        }

        // atualiza o cache da lista, pra reação voltar certa até a próxima leitura
        _store.UpdateAll<List<TaskComment>>(Key(updated.TaskId),
            list =>
            {
                // Only Reactions is copied from the server result onto matching cached entries,
                // and this runs only after a successful toggle because failures throw above.
                foreach (var comment in list.Where(c => c.Id == commentId))
                    comment.Reactions = updated.Reactions;
                return list;
            });

        return updated;
    }

    /// <summary>
    /// Searches every cached list whose key starts with "comments:" and returns the first comment
    /// with that Id, or null.
    /// </summary>
    private TaskComment? FindComment(Guid commentId)
        => _store.GetAll<List<TaskComment>>("comments:")
            .SelectMany(c => c)
            .FirstOrDefault(c => c.Id == commentId);

    /// <summary>
    /// Example: a 50-character text becomes its first 40 characters plus "…", and texts of 40 or
    /// fewer characters stay as they are.
    /// </summary>
    private static string Short(string text) => text.Length <= 40 ? text : text[..40] + "…";

    /// <summary>
    /// Returns true after success and false only for ServerUnavailableException, each after
    /// reporting state, and any other exception reaches the caller of EditAsync or DeleteAsync.
    /// </summary>
    private async Task<bool> TryOnlineAsync(Func<Task> action)
    {
        try
        {
            await action();
            _state.ReportOnline();
            return true;
        }
        catch (ServerUnavailableException exception)
        {
            _state.ReportOffline(exception);
            return false;
        }
    }
}
