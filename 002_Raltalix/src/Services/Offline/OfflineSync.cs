/*
 * Replays queued offline operations against the HTTP task, checklist, comment and attachment
 * services. TrySyncAsync walks the outbox in order and hands each operation to SendAsync, which
 * passes the remaining kinds to SendFirstKindsAsync. An operation leaves the queue once it
 * succeeds or the server rejects it, and rejection messages are collected for the caller.
 * Temporary ids are swapped for server ids through the store's Resolve and Replace, so later
 * operations reach records that earlier ones created. A set of tasks touched in the current run is
 * shared across these calls and drops version checks that the run's own changes would trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;
using Raltalix.Core.Services;

namespace Raltalix.Services.Offline;

public sealed class OfflineSync
{
    private readonly OfflineStore _store;
    private readonly OfflineState _state;
    private readonly HttpTaskService _tasks;
    private readonly HttpChecklistService _checklist;
    private readonly HttpCommentService _comments;
    private readonly HttpAttachmentService? _attachments;

    /// <summary>
    /// Set for the length of a run, so an overlapping call returns null at once instead of
    /// replaying the queue twice.
    /// </summary>
    private bool _running;

    public OfflineSync(
        OfflineStore store,
        OfflineState state,
        HttpTaskService tasks,
        HttpChecklistService checklist,
        HttpCommentService comments,
        HttpAttachmentService? attachments = null) {
        _store = store;
        _state = state;
        _tasks = tasks;
        _checklist = checklist;
        _comments = comments;
        _attachments = attachments;
    }

    /// <summary>
    /// Counts operations still in the outbox, including those left behind when a run stopped
    /// because the server dropped.
    /// </summary>
    public int PendingCount => _store.Outbox.Count;

    /// <summary>
    /// Envia a fila na ordem em que as operações aconteceram. Retorna a lista de falhas, ou null
    /// se o servidor não responde (ou se já estava sincronizando) — nesse caso nada foi perdido
    /// e a rede volta a ser tentada por outro caminho.
    /// </summary>
    public async Task<List<string>?> TrySyncAsync() {
        if (_running || _store.Outbox.Count == 0) {
            return null;
        }

        _running = true;
        var failures = new List<string>();
        var sent = 0;
        // Real ids of tasks created or changed earlier in this run; SendAsync both reads and fills
        // it.
        var touched = new HashSet<Guid>();
        try {
            foreach (var operation in _store.Outbox) {
                // Takes the outbox entry with the same Id when there is one, and falls back to the
                // enumerated instance otherwise.
                var current = _store.Outbox.FirstOrDefault(o => o.Id == operation.Id) ?? operation;
                try {
                    await SendAsync(current, touched);
                    sent++;
                } catch (ServerUnavailableException error) {
                    _state.ReportOffline(error);
                    // The current operation and everything after it stay in the outbox, so the
                    // next run resumes in the same order; null is returned when nothing was sent.
                    return sent > 0 ? failures : null;
                } catch (DomainException error) {
                    // Validação: retentar não resolve, e a pendência sobe ao usuário.
                    failures.Add($"{current.Description}: {error.Message}");
                } catch (UnauthorizedAccessException error) {
                    failures.Add($"{current.Description}: {error.Message}");
                }

                // Reached only after a success or a rejection, because the outage path has already
                // returned.
                _store.Remove(current);
                _state.NotifyChanged();
            }

            // Only a run that walked the whole queue reports online and saves the store.
            _state.ReportOnline();
            _store.Save();
            return failures;
        } finally {
            _running = false;
        }
    }

    private async Task SendAsync(OfflineOperation operation, HashSet<Guid> touched) {
        // Maps a temporary task id to the server id when the store knows one; CreateTask uses the
        // raw id only as the key it replaces.
        var taskId = _store.Resolve(operation.TaskId);

        switch (operation.Kind) {
            case OfflineOperationKind.CreateTask: {
                var data = JsonSerializer.Deserialize<NewTask>(operation.NewTask!, ApiJson.Options)!;
                var created = await _tasks.CreateAsync(data);
                // Later operations on this task now resolve to created.Id; returning early skips
                // the touched.Add at the end, whose taskId was resolved before creation.
                _store.Replace(operation.TaskId, created.Id);
                touched.Add(created.Id);
                return;
            }

            case OfflineOperationKind.UpdateTask:
                var changes = JsonSerializer.Deserialize<TaskChanges>(operation.Changes!, ApiJson.Options)!;
                // Uma tarefa criada offline mudou de versão a cada operação enviada: mandar o
                // versionamento aqui faria a mudança posterior ser recusada por ela mesma
                if (touched.Contains(taskId)) {
                    // Example: a task is created offline, then edited twice; the create adds its
                    // id to touched, so both edits are sent without ExpectedVersion.
                    changes = changes with { ExpectedVersion = null };
                }

                await _tasks.UpdateAsync(taskId, changes);
                break;

            case OfflineOperationKind.AssignTask:
                await _tasks.AssignAsync(taskId, operation.UserId);
                break;
            case OfflineOperationKind.CompleteTask:
                await _tasks.CompleteAsync(taskId);
                break;
            case OfflineOperationKind.ReopenTask:
                await _tasks.ReopenAsync(taskId);
                break;
            case OfflineOperationKind.SetCompletedOn:
                await _tasks.SetCompletedOnAsync(taskId, operation.Date!.Value);
                break;
            case OfflineOperationKind.ArchiveTask:
                await _tasks.ArchiveAsync(taskId);
                break;
            case OfflineOperationKind.RestoreTask:
                await _tasks.RestoreAsync(taskId);
                break;
            case OfflineOperationKind.DeleteTask:
                await _tasks.DeleteAsync(taskId);
                break;

            case OfflineOperationKind.ChecklistRename:
                // Checklist and comment operations resolve ItemId, which may be the temporary id
                // of an item created earlier in the queue.
                await _checklist.RenameAsync(_store.Resolve(operation.ItemId!.Value), operation.Text!);
                break;
            case OfflineOperationKind.ChecklistDelete:
                await _checklist.DeleteAsync(_store.Resolve(operation.ItemId!.Value));
                break;

            case OfflineOperationKind.CommentEdit:
                await _comments.EditAsync(_store.Resolve(operation.ItemId!.Value), operation.Text!);
                break;
            case OfflineOperationKind.CommentDelete:
                await _comments.DeleteAsync(_store.Resolve(operation.ItemId!.Value));
                break;
            case OfflineOperationKind.CommentWithFiles:
                await SendCommentWithFilesAsync(operation, taskId);
                break;

            default:
                // MoveTask, PlaceTask, ChecklistAdd, ChecklistSetDone and CommentAdd are sent from
                // there.
                await SendFirstKindsAsync(operation);
                break;
        }

        // Every operation that reached the server marks its task, so a later UpdateTask on it in
        // the same run goes without a version.
        touched.Add(taskId);
    }

    private async Task SendCommentWithFilesAsync(OfflineOperation operation, Guid taskId) {
        // InvalidOperationException is not among the exceptions TrySyncAsync catches, so it leaves
        // the run with this operation still queued.
        var files = _attachments ?? throw new InvalidOperationException("OfflineSync sem HttpAttachmentService não envia arquivos");

        // Ordem do servidor: comentário, anexos, o que falhou, e um comentário que falhou totalmente
        // some.
        var resumed = operation.Done;
        if (!operation.Done) {
            // Done marks that the comment already exists, so a run cut off during uploads retries
            // only the remaining files on the same comment. The flag and the new id go both to the
            // queued copy and to this instance.
            var created = await _comments.AddAsync(taskId, operation.Text ?? string.Empty, true, null);
            _store.Replace(operation.ItemId!.Value, created.Id);
            _store.UpdateFirst(o => o.Id == operation.Id, o => {
                o.ItemId = created.Id;
                o.Done = true;
            });
            operation.ItemId = created.Id;
            operation.Done = true;
        }

        var commentId = operation.ItemId!.Value;
        var failures = new List<string>();
        // Iterada por cópia: a cada arquivo tratado o anexo sai da operação, dentro da mesma operação na fila
        var sucesso = 0;
        foreach (var file in operation.Files.ToList()) {
            // PathOf may return null; a missing file counts as a failure and still leaves the
            // queue below.
            var path = OfflineFiles.PathOf(file);
            if (path is null || !File.Exists(path)) {
                failures.Add($"{file.Name}: {L.T("Não encontrado.")}");
            } else {
                try {
                    await using var stream = File.OpenRead(path);
                    await files.UploadAsync(taskId, file.Name, stream, file.SizeBytes, null, CancellationToken.None, commentId);
                    sucesso++;
                } catch (DomainException error) {
                    failures.Add($"{file.Name}: {error.Message}");
                    // ServerUnavailableException e UnauthorizedAccessException seguem para o TrySyncAsync:
                    // parar sem apagar esse arquivo da fila é a única forma de ele tentar de novo
                }
            }

            // Enviado ou recusado de vez: o anexo sai da fila e não é reenviado no próximo ciclo
            OfflineFiles.Delete([file]);
            // Removed from both the stored operation and this instance, so a later run finds only
            // the files not yet handled.
            _store.UpdateFirst(o => o.Id == operation.Id, o => o.Files.RemoveAll(f => f.Id == file.Id));
            operation.Files.RemoveAll(f => f.Id == file.Id);
        }

        if (failures.Count > 0) {
            // Comentário sem texto cujos anexos falharam todos não pode sobrar vazio no servidor
            if (sucesso == 0 && !resumed && string.IsNullOrWhiteSpace(operation.Text)) {
                await _comments.DeleteAsync(commentId);
            }

            // Example: three files, one missing and two uploaded; sucesso is 2, the comment stays,
            // and one DomainException names the missing file. TrySyncAsync records it and drops
            // the operation. sucesso counts only uploads made in this call.
            throw new DomainException(string.Join("; ", failures));
        }
    }

    private async Task SendFirstKindsAsync(OfflineOperation operation) {
        switch (operation.Kind) {
            case OfflineOperationKind.MoveTask:
                await _tasks.MoveToColumnAsync(_store.Resolve(operation.TaskId), operation.ColumnId!.Value, false);
                break;
            case OfflineOperationKind.PlaceTask:
                // ItemId is the anchor here; it is resolved when set, and null is passed
                // otherwise.
                await _tasks.PlaceAsync(
                    _store.Resolve(operation.TaskId),
                    operation.ColumnId!.Value,
                    operation.ItemId is { } anchor ? _store.Resolve(anchor) : null);
                break;

            case OfflineOperationKind.ChecklistAdd:
                var added = await _checklist.AddAsync(_store.Resolve(operation.TaskId), operation.Text!);
                // Maps the item's temporary id, so later rename, done or delete operations in the
                // queue reach it.
                _store.Replace(operation.ItemId!.Value, added.Id);
                break;
            case OfflineOperationKind.ChecklistSetDone:
                await _checklist.SetDoneAsync(_store.Resolve(operation.ItemId!.Value), operation.Done);
                break;

            case OfflineOperationKind.CommentAdd:
                var comment = await _comments.AddAsync(_store.Resolve(operation.TaskId), operation.Text!,
                    false,
                    operation.ReplyToId is { } reply ? _store.Resolve(reply) : null);
                // ReplyToId is resolved so that a reply to a comment created offline reaches the
                // real comment. ItemId is optional and is mapped only when it is set.
                if (operation.ItemId is { } itemId) {
                    _store.Replace(itemId, comment.Id);
                }
                break;
        }
    }
}
