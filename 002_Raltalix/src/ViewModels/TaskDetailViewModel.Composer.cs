/*
 * Sends everything in the task composer in one pass. It takes a snapshot of the text, files, reply
 * target and the chosen column, assignee and due date, then posts the comment. When the server is
 * unavailable and files are attached, it falls back to the offline outbox; on failure it puts
 * everything back into the composer. After that it uploads the files, applies the field changes
 * and reloads comments, attachments and history. IsSending guards the whole sequence against
 * overlapping runs. TaskGroup is a plain holder for a named set of task cards.
 */
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Models;
using Raltalix.Services;
using Raltalix.Views;

namespace Raltalix.ViewModels;

public partial class TaskDetailViewModel : SheetViewModel
{
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task SendComment()
    {
        // A second invocation while a send is still awaiting returns at once, so the same draft is
        // never posted twice.
        if (IsSending) return;
        CommentError = null;

        // Composer state is captured before any await, so edits made while sending do not change
        // what this run sends or applies.
        var files = PendingFiles.ToList();
        var assignee = ComposerAssignee;
        var due = ComposerDue;
        var movingTo = ComposerColumn;
        var body = EmojiCatalog.ReplaceAtEnd(NewComment);
        var hasText = !string.IsNullOrWhiteSpace(body);

        // Nothing typed, attached or chosen means there is nothing to do, and IsSending is never
        // raised.
        if (!hasText && files.Count == 0 && assignee is null
            && due is null && movingTo is null)
            return;

        IsSending = true;
        try
        {
            if (hasText || files.Count > 0)
            {
                // The composer is cleared up front for instant feedback; the failure branch below
                // restores it.
                DraftRestored = false;
                NewComment = string.Empty;
                PendingFiles.Clear();
                var reply = ReplyingTo;
                ReplyingTo = null;
                var bodyWithTokens = hasText ? WithMentionTokens(body) : string.Empty;
                // Only text gets an optimistic "sending" entry; a file-only comment shows nothing
                // until the reload.
                CommentItemViewModel? pending = hasText ? ShowSending(bodyWithTokens) : null;
                TaskComment? created = null;
                Exception? error = null;
                bool inBackground = false;
                try
                {
                    created = await CommentService.AddAsync(
                        Card.Task.Id, bodyWithTokens, files.Count > 0, reply?.Comment.Id);
                }
                catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
                {
                    error = ex;
                }

                // Offline: the outbox holds the text and every file
                // and sends them once the server is reachable again.
                if (error is ServerUnavailableException && files.Count > 0
                    && CommentService is Raltalix.Services.Offline.OfflineCommentService offline
                    && Raltalix.Services.Offline.OfflineFiles.IsAvailable)
                {
                    try
                    {
                        created = await offline.QueueWithFilesAsync(
                            Card.Task.Id,
                            bodyWithTokens,
                            files.Select(f => new Raltalix.Services.Offline.OfflineFile(
                                f.Name, f.SizeBytes, f.Open)).ToList());
                        error = null;
                        inBackground = true;
                    }
                    catch (Exception ex) when (ErrorReporter.IsUserFacing(ex) || ex is IOException)
                    {
                        // A comment the outbox could not hold fails like
                        // any other — left in the composer, shown on it —
                        // never disguised as success.
                        Exception end = ex is IOException
                            ? new ServerUnavailableException(ex)
                            : ex;
                        error = end;
                    }
                }

                // Failed: the text goes back into the composer so it
                // isn't lost, along with the files.
                if (error is not null || created is null)
                {
                    if (pending is not null) RemoveSending(pending);
                    CommentError = error?.Message;
                    // The draft is only put back if the composer is still empty, so anything typed
                    // during the send is not overwritten; the reply target is handled the same
                    // way.
                    if (NewComment.Length == 0) NewComment = body;
                    foreach (var f in files)
                        PendingFiles.Add(f);
                    if (ReplyingTo is null) ReplyingTo = reply;
                    return;
                }

                if (pending is not null)
                {
                    var view = pending;
                    // The optimistic entry becomes the real comment by taking the server id, so it
                    // is not removed or duplicated.
                    view.SentId = created.Id;
                    view.IsSending = false;
                }

                // Uploads are skipped when the outbox queued the files. For example, with 3 files
                // and 1 uploaded, uploadFailed becomes false; with 0 uploaded, it becomes true.
                var uploadFailed = !inBackground && files.Count > 0;
                if (uploadFailed)
                {
                    var uploaded = await UploadFilesAsync(created.Id, files);
                    uploadFailed = uploaded == 0;
                }

                // No file made it: a comment that had no body of its
                // own is dropped — it would only surface as an
                // "Empty note" placeholder.
                if (uploadFailed && !hasText)
                {
                    await CommentService.DeleteAsync(created.Id);
                }
            }

            try
            {
                // Each change is applied only if it differs from the task's current value, so
                // choosing the current column, assignee or date does nothing.
                if (movingTo is not null
                    && movingTo.Id != Card.Task.ColumnId)
                {
                    await ApplyAsync(_actions.MoveToColumnAsync(Card, movingTo.Id));
                }
                if (assignee is not null
                    && assignee.UserId != Card.Task.AssignedToUserId)
                {
                    await ApplyAsync(_actions.AssignAsync(Card, assignee.UserId));
                }
                if (due is not null
                    && DateOnly.FromDateTime(due.Value)
                        != Card.Task.DueDate)
                {
                    await ApplyAsync(_actions.SetDueAsync(Card,
                        DateOnly.FromDateTime(due.Value)));
                }
            }
            catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
            {
                // A failed field change is shown, but the composer choices below are still
                // cleared.
                CommentError = ex.Message;
            }

            ComposerAssignee = null;
            ComposerDue = null;
            ComposerColumn = null;
            // Reconcile the composer with the (possibly updated) task.
            SyncSelectedColumn();
            SyncSelectedAssignee();
        }
        finally
        {
            // The flag drops before the reload, so a new send can start while comments are still
            // loading.
            IsSending = false;
        }

        // Reloaded last, so comments/attachments/history land
        // after the card already reflects the changes above.
        await Task.WhenAll(
            LoadCommentsAsync(),
            WhenOnlineAsync(LoadAttachmentsAsync),
            LoadHistoryAsync());
    }
}

/// <summary>
/// A named slice of the board's tasks.
/// </summary>
public class TaskGroup
{
    public string Name { get; set; } = string.Empty;
    public Guid? BoardId { get; set; }
    public List<TaskCardViewModel> Tasks { get; set; } = [];
    public int Count { get; set; }
}
