/*
 * Comment calls for a task: page through, add, edit, delete and read revisions.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ICommentService
{
    /// <summary>
    /// At most limit comments, 50 by default, optionally only those before a given time.
    /// </summary>
    Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50);
    Task<TaskComment> AddAsync(Guid taskId, string body, bool withAttachments = false);
    Task EditAsync(Guid commentId, string body);
    Task DeleteAsync(Guid commentId);

    // the versions this comment has been edited through.
    Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId);
}
