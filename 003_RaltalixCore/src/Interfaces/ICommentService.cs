/*
 * Caller-facing contract for a task's comment thread. It covers reading pages, posting as a reply
 * or with separately uploaded attachments, editing and deleting one's own comments, reactions,
 * pins, revision history and typing notices. Calls that take a comment id reach the task through
 * that comment, so the same visibility rule applies whichever id is given. Reaction and pin calls
 * answer with the comment as it stands afterwards, so a client can repaint it without a second
 * read.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Paging runs backwards from the newest. Pass no before value for the latest page, then the time
/// of the oldest comment shown to get the page before it. Each page holds up to limit comments, 50
/// by default.
/// </summary>
public interface ICommentService
{
    /// <summary>One page of a task's thread, oldest first — see docs/task-comments.md. The newest comment is the one
    /// at the bottom: a chat opens at the end of its conversation, not at the beginning of its history.</summary>
    Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50);

    /// <summary>Adds a comment. <paramref name="body"/> is HTML and is checked at the door: only the tags, attributes
    /// and link protocols in docs/task-comments.md may come near storage — a client that sends anything else is
    /// refused.
    ///
    /// <paramref name="withAttachments"/> is declared by a client that uploads its files separately.
    ///
    /// <paramref name="replyToId"/> puts the comment into an existing comment's conversation (docs/task-comments.md —
    /// replies): null makes it a comment of its own.</summary>
    Task<TaskComment> AddAsync(Guid taskId, string body, bool withAttachments = false, Guid? replyToId = null);

    /// <summary>Replaces what the author's comment says. Only the author may do it, on a comment that is not
    /// deleted.</summary>
    Task EditAsync(Guid commentId, string body);

    /// <summary>Removes the author's comment.</summary>
    Task DeleteAsync(Guid commentId);

    /// <summary>US-232: the comment's earlier wording. The task is reached through the comment, so a person who may
    /// not see a task is refused the same as one who cannot see the comment at all.</summary>
    Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId);

    /// <summary>Sets or clears the active user's reaction with <paramref name="emoji"/> on the comment, and answers
    /// with the comment — reactions included — as it stands afterwards. The task is reached through the comment, so a
    /// person who may not see a task may not react to a comment on it any more than they may read one.</summary>
    Task<TaskComment> ToggleReactionAsync(Guid commentId, string emoji);

    /// <summary>The task's pinned comments the active user may be shown. Anyone who may see the task may see which of
    /// its comments are pinned. See docs/task-comments.md.</summary>
    Task<List<TaskComment>> GetPinnedAsync(Guid taskId);

    /// <summary>Pins the comment to its task's card, or takes that pin away, and answers with the comment as it stands
    /// afterwards. The task is reached through the comment, so a person who may not see a task may not pin a comment
    /// on it any more than they may read one.</summary>
    Task<TaskComment> SetPinnedAsync(Guid commentId, bool pinned);

    /// <summary>Announces that the active user is typing on a task; see docs/task-comments.md. A person who may not see
    /// a task may not say anything about one either.</summary>
    Task TypingAsync(Guid taskId);
}
