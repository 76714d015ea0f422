/*
 * Stand-in for the app's API server: comment routes, through the stand-in's CommentService. A
 * page is limit comments (50 unless told) older than before, newest first; reactions and pins
 * answer with the comment as it stands afterwards.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Comments
{
    public static void MapComments(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("tasks/{id:guid}/comments", (Guid id, DateTime? before, int? limit, ICommentService comments) =>
            comments.GetAsync(id, before, limit ?? 50));
        v1.MapPost("tasks/{id:guid}/comments", (Guid id, AddCommentRequest body, ICommentService comments) =>
            comments.AddAsync(id, body.Body, body.WithAttachments, body.ReplyToId));
        v1.MapPost("tasks/{id:guid}/typing", (Guid id, ICommentService comments) => comments.TypingAsync(id));
        v1.MapGet("tasks/{id:guid}/comments/pinned", (Guid id, ICommentService comments) => comments.GetPinnedAsync(id));
        v1.MapPut("comments/{id:guid}/pin", (Guid id, PinRequest body, ICommentService comments) => comments.SetPinnedAsync(id, body.Pinned));
        v1.MapPut("comments/{id:guid}", (Guid id, CommentRequest body, ICommentService comments) => comments.EditAsync(id, body.Body));
        v1.MapDelete("comments/{id:guid}", (Guid id, ICommentService comments) => comments.DeleteAsync(id));
        v1.MapGet("comments/{id:guid}/revisions", (Guid id, ICommentService comments) => comments.GetRevisionsAsync(id));
        v1.MapPost("comments/{id:guid}/reactions", (Guid id, ReactionRequest body, ICommentService comments) =>
            comments.ToggleReactionAsync(id, body.Emoji));
    }
}
