/*
 * Holds attachment records across a two-step upload. A record is added as pending, read back with
 * its storage key so the upload can be checked, and then marked available. Separate reads serve a
 * task's file list and downloads, and soft deletes work on one attachment or on all files of a
 * comment.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IAttachmentRepository
{
    /// <summary>
    /// Records an attachment whose upload has not been confirmed yet.
    /// </summary>
    Task<string> AddPendingAsync(TaskAttachment attachment);

    /// <summary>
    /// A pending attachment and the key its object is stored under — what
    /// confirming the upload has to check. Null when there is no pending
    /// attachment with that id.
    /// </summary>
    Task<(TaskAttachment Attachment, string StorageKey)?> GetPendingAsync(Guid attachmentId);

    /// <summary>
    /// The step that makes a pending attachment usable, taken after the pending record and its
    /// storage key have been checked.
    /// </summary>
    Task MarkAvailableAsync(Guid attachmentId);

    /// <summary>
    /// The files on a task.
    /// </summary>
    Task<List<TaskAttachment>> GetByTaskAsync(Guid taskId);

    /// <summary>
    /// The ready attachment and its storage key together — what is needed to
    /// hand out a temporary download link.
    /// </summary>
    Task<(TaskAttachment Attachment, string StorageKey)?> GetForDownloadAsync(Guid attachmentId);

    Task<TaskAttachment> SoftDeleteAsync(Guid attachmentId);

    Task SoftDeleteByCommentAsync(Guid commentId);
}
