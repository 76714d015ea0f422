/*
 * Stand-in for the app's API server: attachment records over the in-memory store. A record starts
 * pending under a new storage key, with who uploaded it filled in here, and is listed and served
 * only once its upload is confirmed. An attachment is reached through its task, so one on a task
 * the person cannot see is not found.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class AttachmentRepository(Store store, ICurrentUserContext user, IClock clock) : IAttachmentRepository
{
    /// <summary>Fills in the new record (the caller keeps using its id) and answers with its storage key.</summary>
    public Task<string> AddPendingAsync(TaskAttachment attachment)
    {
        lock (store.Gate)
        {
            if (store.Tasks.FirstOrDefault(t => t.Id == attachment.TaskId) is not { } task || !store.CanSee(user.UserId, task))
                throw new NotFoundException(L.T("Tarefa não encontrada."));
            attachment.Id = Guid.NewGuid();
            attachment.CreatedAt = clock.UtcNow;
            attachment.UploadedByUserId = user.UserId;
            attachment.UploadedByName = store.User(user.UserId)?.Name ?? string.Empty;
            var key = Guid.NewGuid().ToString("N");
            store.Attachments.Add(new StoredAttachment { Attachment = Store.Copy(attachment), Key = key });
            return Task.FromResult(key);
        }
    }

    public Task<(TaskAttachment Attachment, string StorageKey)?> GetPendingAsync(Guid attachmentId)
    {
        lock (store.Gate)
            return Task.FromResult<(TaskAttachment, string)?>(Find(attachmentId) is { Available: false, DeletedAt: null } found
                ? (Store.Copy(found.Attachment), found.Key) : null);
    }

    public Task MarkAvailableAsync(Guid attachmentId)
    {
        lock (store.Gate)
            (Find(attachmentId) ?? throw new NotFoundException(L.T("Anexo não encontrado."))).Available = true;
        return Task.CompletedTask;
    }

    public Task<List<TaskAttachment>> GetByTaskAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Attachments
                .Where(a => a.Attachment.TaskId == taskId && a.Available && a.DeletedAt is null && Visible(a))
                .OrderBy(a => a.Attachment.CreatedAt).Select(a => Store.Copy(a.Attachment)).ToList());
    }

    public Task<(TaskAttachment Attachment, string StorageKey)?> GetForDownloadAsync(Guid attachmentId)
    {
        lock (store.Gate)
            return Task.FromResult<(TaskAttachment, string)?>(Find(attachmentId) is { Available: true, DeletedAt: null } found
                ? (Store.Copy(found.Attachment), found.Key) : null);
    }

    public Task<TaskAttachment> SoftDeleteAsync(Guid attachmentId)
    {
        lock (store.Gate)
        {
            var found = Find(attachmentId) ?? throw new NotFoundException(L.T("Anexo não encontrado."));
            found.DeletedAt ??= clock.UtcNow;
            return Task.FromResult(Store.Copy(found.Attachment));
        }
    }

    public Task SoftDeleteByCommentAsync(Guid commentId)
    {
        lock (store.Gate)
            foreach (var found in store.Attachments.Where(a => a.Attachment.CommentId == commentId && a.DeletedAt is null && Visible(a)))
                found.DeletedAt = clock.UtcNow;
        return Task.CompletedTask;
    }

    private bool Visible(StoredAttachment attachment) =>
        store.Tasks.FirstOrDefault(t => t.Id == attachment.Attachment.TaskId) is { } task && store.CanSee(user.UserId, task);

    private StoredAttachment? Find(Guid attachmentId) =>
        store.Attachments.FirstOrDefault(a => a.Attachment.Id == attachmentId && Visible(a));
}
