/*
 * Persistence contract behind task comments. It covers paged reads of a thread, single-comment
 * lookup, adding, editing, soft deletion, pinning, reactions and revision history. Its calls take
 * ids and values the service above has already checked: bodies arrive validated, and
 * CanCommentAsync answers whether the active scope reaches the task. Several writes return a bool,
 * so the caller can tell whether anything happened before it announces a change.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Where the comments on a task are kept.</summary>
public interface ICommentRepository
{
    /// <summary>One page of a task's thread, ordered oldest first so the current page already reads in sequence (see
    /// docs/task-comments.md). <paramref name="before"/> is the moment of the oldest comment the client already shows —
    /// null asks for the most recent page — and <paramref name="limit"/> caps the page. Replies, attachments and
    /// reactions come with the comments they belong to; revisions do not, and are asked for only when one opens them.</summary>
    Task<List<TaskComment>> GetByTaskAsync(Guid taskId, DateTime? before, int limit);

    /// <summary>
    /// The result is nullable, so a caller must handle an id that finds no comment.
    /// </summary>
    Task<TaskComment?> GetByIdAsync(Guid commentId);
    Task AddAsync(TaskComment comment);

    /// <summary>Replaces what a comment says and records <see cref="TaskComment.EditedAt"/>. <paramref name="body"/> is
    /// already validated against the HTML whitelist by the service.</summary>
    Task UpdateBodyAsync(Guid commentId, string body);

    /// <summary>
    /// The comment is marked deleted rather than having its row erased, unlike a hard delete.
    /// </summary>
    Task SoftDeleteAsync(Guid commentId);

    /// <summary>Whether a comment may be written on the task — the task itself within reach of the active scope.</summary>
    Task<bool> CanCommentAsync(Guid taskId);

    /// <summary>The task's pinned comments, unpaged.</summary>
    Task<List<TaskComment>> GetPinnedAsync(Guid taskId);

    /// <summary>Sets whether a comment is pinned on its task's card. True when there was a comment to pin, whether or
    /// not the flag had to change.</summary>
    Task<bool> SetPinnedAsync(Guid commentId, bool pinned);

    /// <summary>Sets or clears the active user's reaction with <paramref name="emoji"/>, whichever must happen. True
    /// when anything changed — so nobody is told about a reaction that was already as asked.</summary>
    Task<bool> ToggleReactionAsync(Guid commentId, string emoji);

    /// <summary>The comment's earlier wording only — what it says now is on the comment.</summary>
    Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId);
}
