/*
 * Drives the attachment flow for a task. A caller begins an upload to get a ticket, sends the
 * bytes where the ticket points, then completes the upload, and only then is the file usable. The
 * service also lists a task's files, reports the size limit, hands out download links and deletes
 * files.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

public interface IAttachmentService
{
    /// <summary>
    /// The files on a task.
    /// </summary>
    Task<List<TaskAttachment>> GetAsync(Guid taskId);

    /// <summary>
    /// Reserves the attachment record and returns where the bytes should be
    /// uploaded to. The file is only usable once
    /// <see cref="CompleteUploadAsync"/> has confirmed the upload.
    ///
    /// A comment may carry files of its own: pass
    /// <paramref name="commentId"/> to attach the file to that comment.
    /// </summary>
    Task<UploadTicket> BeginUploadAsync(
        Guid taskId,
        string fileName,
        long sizeBytes,
        Guid? commentId = null);

    /// <summary>
    /// The largest file accepted on this task, and where the figure comes
    /// from.
    /// </summary>
    Task<AttachmentLimit> GetMaxSizeAsync(Guid taskId);

    /// <summary>
    /// Confirms the bytes were uploaded and only then makes the file usable.
    /// </summary>
    Task<TaskAttachment> CompleteUploadAsync(Guid attachmentId);

    /// <summary>
    /// Returns the download address as a Uri; the repository supplies the ready attachment with its
    /// storage key for this.
    /// </summary>
    Task<Uri> GetDownloadUrlAsync(Guid attachmentId);

    Task DeleteAsync(Guid attachmentId);
}
