/*
 * Stand-in for the app's API server: comments, as ICommentService describes them. Every call
 * reaches the task through the comment or the task id, and a task the person cannot see is not
 * found. A comment needs text unless its files follow; a reply joins the conversation of the first
 * comment it answers. Only the author edits or deletes a comment, and deleting takes its files
 * with it. A new comment is written to the task's history, and everyone who knows about the task
 * is notified (the people it mentions as mentioned, the rest as commented).
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public sealed class CommentService(
    ICommentRepository comments,
    IAttachmentRepository attachments,
    IActivityLogRepository activityLog,
    INotifier notifier,
    IChangeFeed changeFeed,
    IWebhookOutbox webhooks,
    ICurrentUserContext current) : ICommentService
{
    public async Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50)
    {
        await RequireTaskAsync(taskId);
        return await comments.GetByTaskAsync(taskId, before, limit);
    }

    public async Task<TaskComment> AddAsync(Guid taskId, string body, bool withAttachments = false, Guid? replyToId = null)
    {
        await RequireTaskAsync(taskId);
        body = body?.Trim() ?? string.Empty;
        if (body.Length == 0 && !withAttachments)
            throw new DomainException(L.T("O comentário precisa de texto."));
        if (replyToId is { } replyTo)
        {
            var answered = await comments.GetByIdAsync(replyTo);
            if (answered is null || answered.TaskId != taskId)
                throw new DomainException(L.T("Comentário não encontrado."));
            replyToId = answered.ReplyToId ?? answered.Id;
        }
        var comment = new TaskComment { TaskId = taskId, Body = body, ReplyToId = replyToId };
        await comments.AddAsync(comment);

        await LogAsync(taskId, "Commented", L.T("Comentário adicionado"));
        await webhooks.PublishAsync(taskId, WebhookEvent.TaskCommented, RichText.ToPlain(body));
        var mentioned = Mentions.Token().Matches(body).Select(m => Guid.Parse(m.Groups["id"].Value)).Distinct().ToList();
        if (mentioned.Count > 0)
            await notifier.TaskToAsync(taskId, mentioned, NotificationType.Mentioned, new Localized("{{actor}} mencionou você em {{task}}"));
        await notifier.TaskAsync(taskId, NotificationType.Commented, new Localized("{{actor}} comentou em {{task}}"), mentioned);
        await changeFeed.TaskChangedAsync(taskId);
        return (await comments.GetByIdAsync(comment.Id))!;
    }

    public async Task EditAsync(Guid commentId, string body)
    {
        var comment = await RequireOwnAsync(commentId);
        body = body?.Trim() ?? string.Empty;
        if (body.Length == 0)
            throw new DomainException(L.T("O comentário precisa de texto."));
        if (body == comment.Body)
            return;
        await comments.UpdateBodyAsync(commentId, body);
        await LogAsync(comment.TaskId, "CommentEdited", L.T("Comentário editado"));
        await changeFeed.TaskChangedAsync(comment.TaskId);
    }

    public async Task DeleteAsync(Guid commentId)
    {
        var comment = await RequireOwnAsync(commentId);
        await comments.SoftDeleteAsync(commentId);
        await attachments.SoftDeleteByCommentAsync(commentId);
        await LogAsync(comment.TaskId, "CommentDeleted", L.T("Comentário apagado"));
        await changeFeed.TaskChangedAsync(comment.TaskId);
    }

    public async Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId)
    {
        await RequireAsync(commentId);
        return await comments.GetRevisionsAsync(commentId);
    }

    public async Task<TaskComment> ToggleReactionAsync(Guid commentId, string emoji)
    {
        var comment = await RequireAsync(commentId);
        if (comment.DeletedAt is not null)
            throw new DomainException(L.T("O comentário foi apagado."));
        if (string.IsNullOrWhiteSpace(emoji))
            throw new DomainException(L.T("Escolha um emoji."));
        if (await comments.ToggleReactionAsync(commentId, emoji.Trim()))
            await changeFeed.TaskChangedAsync(comment.TaskId);
        return (await comments.GetByIdAsync(commentId))!;
    }

    public async Task<List<TaskComment>> GetPinnedAsync(Guid taskId)
    {
        await RequireTaskAsync(taskId);
        return await comments.GetPinnedAsync(taskId);
    }

    public async Task<TaskComment> SetPinnedAsync(Guid commentId, bool pinned)
    {
        var comment = await RequireAsync(commentId);
        if (pinned && comment.DeletedAt is not null)
            throw new DomainException(L.T("O comentário foi apagado."));
        if (comment.IsPinned != pinned && await comments.SetPinnedAsync(commentId, pinned))
            await changeFeed.TaskChangedAsync(comment.TaskId);
        return (await comments.GetByIdAsync(commentId))!;
    }

    public async Task TypingAsync(Guid taskId)
    {
        await RequireTaskAsync(taskId);
        await changeFeed.TypingAsync(taskId);
    }

    private async Task RequireTaskAsync(Guid taskId)
    {
        if (!await comments.CanCommentAsync(taskId))
            throw new NotFoundException(L.T("Tarefa não encontrada."));
    }

    private async Task<TaskComment> RequireAsync(Guid commentId) =>
        await comments.GetByIdAsync(commentId) ?? throw new NotFoundException(L.T("Comentário não encontrado."));

    /// <summary>The author's own comment, not deleted.</summary>
    private async Task<TaskComment> RequireOwnAsync(Guid commentId)
    {
        var comment = await RequireAsync(commentId);
        if (comment.AuthorUserId != current.UserId)
            throw new UnauthorizedAccessException(L.T("Só quem escreveu o comentário pode mudá-lo."));
        if (comment.DeletedAt is not null)
            throw new DomainException(L.T("O comentário foi apagado."));
        return comment;
    }

    private Task LogAsync(Guid taskId, string eventType, string description) =>
        activityLog.AddAsync(new ActivityLogEntry { TaskId = taskId, EventType = eventType, Description = description });
}
