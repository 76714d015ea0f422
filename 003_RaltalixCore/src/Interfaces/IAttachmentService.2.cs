using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

public interface IAttachmentService
{
    Task<List<TaskAttachment>> GetAsync(Guid taskId);

    // commentId links the attachment to a specific comment.
    Task<UploadTicket> BeginUploadAsync(Guid taskId, string fileName, long sizeBytes, Guid? commentId = null);

    // What an upload to this task may weigh.
    Task<AttachmentLimit> GetMaxSizeAsync(Guid taskId);

    /// <summary>
    /// Turns a pending upload into a listed attachment.
    /// </summary>
    Task<TaskAttachment> CompleteUploadAsync(Guid attachmentId);

    /// <summary>
    /// A short-lived signed link rather than the file itself.
    /// </summary>
    Task<Uri> GetDownloadUrlAsync(Guid attachmentId);

    Task DeleteAsync(Guid attachmentId);
}
