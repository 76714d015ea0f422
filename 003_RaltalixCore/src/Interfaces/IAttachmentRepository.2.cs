/*
 * Keeps attachment records through a pending-then-available upload, returns the tenant id with
 * pending and downloadable records, and soft-deletes attachments singly or per comment.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IAttachmentRepository
{
    Task<string> AddPendingAsync(TaskAttachment attachment);
    Task<(TaskAttachment Attachment, string TenantId)?> GetPendingAsync(Guid attachmentId);
    Task MarkAvailableAsync(Guid attachmentId);
    Task<List<TaskAttachment>> GetByTaskAsync(Guid taskId);
    Task<(TaskAttachment Attachment, string TenantId)?> GetForDownloadAsync(Guid attachmentId);
    Task<TaskAttachment?> SoftDeleteAsync(Guid attachmentId);
    Task SoftDeleteByCommentAsync(Guid commentId);
}
