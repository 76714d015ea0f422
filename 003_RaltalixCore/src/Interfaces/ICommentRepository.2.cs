/*
 * Stores task comments, read a page at a time before an optional time, soft-deleted, and with
 * their revisions readable per comment.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ICommentRepository
{
    Task<List<TaskComment>> GetByTaskAsync(Guid taskId, DateTime? before, int limit);
    Task<TaskComment> GetByIdAsync(Guid commentId);
    Task AddAsync(TaskComment comment);
    Task UpdateBodyAsync(Guid commentId, string body);
    Task SoftDeleteAsync(Guid commentId);
    Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId);
}
