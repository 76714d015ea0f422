/*
 * Stand-in for the app's API server: task comments over the in-memory store. A comment is reached
 * through its task, so one on a task the person cannot see is not found. Pages run newest first,
 * as the app lists them. Reactions are kept per person and handed out per reader (how many, and
 * whether the reader is among them); an edit keeps the earlier wording as a revision; a deleted
 * comment stays in its conversation with no body.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class CommentRepository(Store store, ICurrentUserContext user, IClock clock) : ICommentRepository
{
    public Task<List<TaskComment>> GetByTaskAsync(Guid taskId, DateTime? before, int limit)
    {
        lock (store.Gate)
            return Task.FromResult(store.Comments
                .Where(c => c.TaskId == taskId && (before is not { } b || c.CreatedAt < b.ToUniversalTime()) && Visible(c))
                .OrderByDescending(c => c.CreatedAt).Take(limit).Select(Read).ToList());
    }

    public Task<TaskComment?> GetByIdAsync(Guid commentId)
    {
        lock (store.Gate)
            return Task.FromResult(Find(commentId) is { } comment ? Read(comment) : null);
    }

    /// <summary>Fills in the new comment (the caller keeps using its id) with its author and time.</summary>
    public Task AddAsync(TaskComment comment)
    {
        lock (store.Gate)
        {
            if (comment.Id == Guid.Empty) comment.Id = Guid.NewGuid();
            comment.AuthorUserId = user.UserId;
            comment.AuthorName = store.User(user.UserId)?.Name ?? string.Empty;
            comment.CreatedAt = clock.UtcNow;
            var stored = Store.Copy(comment);
            stored.Reactions = [];
            stored.Attachments = [];
            store.Comments.Add(stored);
        }
        return Task.CompletedTask;
    }

    public Task UpdateBodyAsync(Guid commentId, string body) => Change(commentId, c =>
    {
        store.Revisions.Add(new StoredRevision(c.Id, c.Body ?? string.Empty, clock.UtcNow));
        c.Body = body;
        c.EditedAt = clock.UtcNow;
    });

    public Task SoftDeleteAsync(Guid commentId) => Change(commentId, c =>
    {
        c.Body = null;
        c.IsPinned = false;
        c.DeletedAt = clock.UtcNow;
    });

    public Task<bool> CanCommentAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Tasks.FirstOrDefault(t => t.Id == taskId) is { } task && store.CanSee(user.UserId, task));
    }

    public Task<List<TaskComment>> GetPinnedAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Comments.Where(c => c.TaskId == taskId && c.IsPinned && Visible(c))
                .OrderByDescending(c => c.CreatedAt).Select(Read).ToList());
    }

    public Task<bool> SetPinnedAsync(Guid commentId, bool pinned)
    {
        lock (store.Gate)
        {
            if (Find(commentId) is not { } comment)
                return Task.FromResult(false);
            comment.IsPinned = pinned;
            return Task.FromResult(true);
        }
    }

    /// <summary>Takes the reader's reaction away when it is there, and puts it there when it is not.</summary>
    public Task<bool> ToggleReactionAsync(Guid commentId, string emoji)
    {
        lock (store.Gate)
        {
            if (Find(commentId) is null)
                return Task.FromResult(false);
            var mine = new Reaction(commentId, user.UserId, emoji);
            if (!store.Reactions.Remove(mine))
                store.Reactions.Add(mine);
            return Task.FromResult(true);
        }
    }

    /// <summary>Oldest first.</summary>
    public Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Revisions.Where(r => r.CommentId == commentId && Find(commentId) is not null)
                .OrderBy(r => r.ReplacedAt).Select(r => new CommentRevision(r.Body, r.ReplacedAt)).ToList());
    }

    private bool Visible(TaskComment comment) =>
        store.Tasks.FirstOrDefault(t => t.Id == comment.TaskId) is { } task && store.CanSee(user.UserId, task);

    private TaskComment? Find(Guid commentId) => store.Comments.FirstOrDefault(c => c.Id == commentId && Visible(c));

    /// <summary>The comment as this reader gets it: reactions counted, and its confirmed files.</summary>
    private TaskComment Read(TaskComment stored)
    {
        var comment = Store.Copy(stored);
        comment.Reactions = store.Reactions.Where(r => r.CommentId == stored.Id).GroupBy(r => r.Emoji)
            .Select(g => new CommentReaction(g.Key, g.Count(), g.Any(r => r.UserId == user.UserId))).ToList();
        comment.Attachments = store.Attachments.Where(a => a.Attachment.CommentId == stored.Id && a.Available && a.DeletedAt is null)
            .Select(a => Store.Copy(a.Attachment)).ToList();
        return comment;
    }

    private Task Change(Guid commentId, Action<TaskComment> change)
    {
        lock (store.Gate)
            change(Find(commentId) ?? throw new NotFoundException(Raltalix.Core.Localization.L.T("Comentário não encontrado.")));
        return Task.CompletedTask;
    }
}
