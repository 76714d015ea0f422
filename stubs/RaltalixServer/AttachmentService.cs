/*
 * Stand-in for the app's API server: attachments, as IAttachmentService describes them. Beginning
 * an upload checks the plan (the free plan's size per file and the workspace's storage, through
 * PlanService) and the stand-in's own cap per file, as it keeps files in memory; it reserves the
 * record and answers with a signed link for the bytes. Completing checks that the bytes really
 * arrived, all of them, before the file can be listed or downloaded. Deleting frees its storage.
 * A file of the task itself is added or deleted only by someone who may change the task; a
 * comment's files go with the comment.
 */
using Microsoft.AspNetCore.StaticFiles;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public sealed class AttachmentService(
    IAttachmentRepository attachments,
    IFileStorage storage,
    ITaskRepository tasks,
    ICommentRepository comments,
    PlanService plans,
    IActivityLogRepository activityLog,
    IChangeFeed changeFeed,
    IWebhookOutbox webhooks,
    Store store,
    ICurrentUserContext user) : IAttachmentService
{
    /// <summary>The largest file the stand-in takes when the plan sets no limit.</summary>
    public const long MaxFileBytes = 100L * 1024 * 1024;

    private static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(1);
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    public async Task<List<TaskAttachment>> GetAsync(Guid taskId)
    {
        await RequireTaskAsync(taskId);
        return await attachments.GetByTaskAsync(taskId);
    }

    public async Task<UploadTicket> BeginUploadAsync(Guid taskId, string fileName, long sizeBytes, Guid? commentId = null)
    {
        await RequireTaskAsync(taskId, change: commentId is null);
        var name = Path.GetFileName(fileName?.Trim() ?? string.Empty);
        if (name.Length == 0)
            throw new DomainException(L.T("O arquivo precisa de um nome."));
        if (sizeBytes < 0)
            throw new DomainException(L.T("Tamanho de arquivo inválido."));
        await plans.RequireAttachmentSizeAsync(taskId, sizeBytes);
        await plans.RequireStorageAsync(taskId, sizeBytes);
        if (sizeBytes > MaxFileBytes)
            throw new DomainException(L.T("Os anexos têm até {0}.", PlanService.FormatSize(MaxFileBytes)));
        if (commentId is { } id && (await comments.GetByIdAsync(id))?.TaskId != taskId)
            throw new DomainException(L.T("Comentário não encontrado."));

        var attachment = new TaskAttachment
        {
            TaskId = taskId,
            CommentId = commentId,
            FileName = name,
            ContentType = ContentTypes.TryGetContentType(name, out var type) ? type : "application/octet-stream",
            SizeBytes = sizeBytes,
        };
        var key = await attachments.AddPendingAsync(attachment);
        return new UploadTicket(attachment.Id, await storage.GetUploadUrlAsync(key, attachment.ContentType, sizeBytes, LinkLifetime));
    }

    public async Task<AttachmentLimit> GetMaxSizeAsync(Guid taskId)
    {
        await RequireTaskAsync(taskId);
        return await plans.AttachmentLimitAsync(taskId) is { } limit
            ? new AttachmentLimit(Math.Min(limit, MaxFileBytes), ByPlan: true)
            : new AttachmentLimit(MaxFileBytes, ByPlan: false);
    }

    public async Task<TaskAttachment> CompleteUploadAsync(Guid attachmentId)
    {
        var (attachment, key) = await attachments.GetPendingAsync(attachmentId)
            ?? throw new NotFoundException(L.T("Anexo não encontrado."));
        if (await storage.GetSizeAsync(key) != attachment.SizeBytes)
            throw new DomainException(L.T("O arquivo não chegou inteiro. Envie de novo."));
        await attachments.MarkAvailableAsync(attachmentId);
        await activityLog.AddAsync(new ActivityLogEntry
        {
            TaskId = attachment.TaskId, EventType = "AttachmentAdded", Description = L.T("Anexo adicionado: {0}", attachment.FileName),
        });
        await webhooks.PublishAsync(attachment.TaskId, WebhookEvent.AttachmentAdded, attachment.FileName);
        await changeFeed.TaskChangedAsync(attachment.TaskId);
        return attachment;
    }

    public async Task<Uri> GetDownloadUrlAsync(Guid attachmentId)
    {
        var (attachment, key) = await attachments.GetForDownloadAsync(attachmentId)
            ?? throw new NotFoundException(L.T("Anexo não encontrado."));
        return await storage.GetDownloadUrlAsync(key, attachment.FileName, attachment.ContentType, LinkLifetime);
    }

    public async Task DeleteAsync(Guid attachmentId)
    {
        var (attachment, key) = await attachments.GetForDownloadAsync(attachmentId)
            ?? throw new NotFoundException(L.T("Anexo não encontrado."));
        if (attachment.CommentId is null)
            await RequireTaskAsync(attachment.TaskId, change: true);
        await attachments.SoftDeleteAsync(attachmentId);
        await storage.DeleteAsync(key);
        await activityLog.AddAsync(new ActivityLogEntry
        {
            TaskId = attachment.TaskId, EventType = "AttachmentRemoved", Description = L.T("Anexo removido: {0}", attachment.FileName),
        });
        await changeFeed.TaskChangedAsync(attachment.TaskId);
    }

    private async Task RequireTaskAsync(Guid taskId, bool change = false)
    {
        var task = await tasks.GetByIdAsync(taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
        if (change)
            lock (store.Gate)
                store.RequireChange(user.UserId, task);
    }
}
