namespace Raltalix.Core.Models;

/// <summary>
/// A comment on a task. Body is null once the comment is deleted; replies point at their
/// conversation's first comment through ReplyToId.
/// </summary>
public class TaskComment
{
    public Guid Id { get; set; }
    public Guid TaskId { get; set; }
    public Guid AuthorUserId { get; set; }
    public string AuthorName { get; set; } = string.Empty;
    public DateTime? AuthorPhotoUpdatedAt { get; set; }
    public string? Body { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? EditedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
    public Guid? ReplyToId { get; set; }
    public bool IsPinned { get; set; }
    public List<CommentReaction> Reactions { get; set; } = [];
    public List<TaskAttachment> Attachments { get; set; } = [];
}

/// <summary>One emoji on a comment: how many reacted with it and whether the reader did.</summary>
public record CommentReaction(string Emoji, int Count, bool Mine);

/// <summary>What a comment said before an edit, and until when.</summary>
public record CommentRevision(string Body, DateTime ReplacedAt);
