/*
 * Shows one task's conversation and files in a sheet, merging comments and history entries into
 * one feed through RebuildFeed after every change. Data comes either from the server through
 * LoadAsync or from _cache and _storedBoards through ShowCached, and both paths end in the same Show methods,
 * so each screen state is built one way. Comments are ordered newest first: comments still being
 * sent, then the latest page, then older pages appended below. File transfers share one
 * cancellation source and status text, so only the transfer started last can be cancelled.
 * Attachment uploads are checked against AttachmentLimit before any request is made.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;
using Raltalix.Services.Offline;

namespace Raltalix.ViewModels;

/// <summary>
/// The task's conversation: comments from people and the system's history entries together.
/// Paginates comments 50 at a time; deleting a comment tombstones it.
/// </summary>
public partial class TaskDetailViewModel : SheetViewModel
{
    /// <summary>Shows the last conversation loaded here, without a server call.</summary>
    public void ShowCached()
    {
        // Without _cache there is nothing cached to show, so the sheet keeps whatever it already has.
        if (_cache == null) return;
        var id = Card.Task.Id;
        if (_storedBoards.CachedColumns(Card) is { } columns) ShowColumns(columns);
        if (_storedBoards.CachedLabels(Card) is { } labels) ShowBoardLabels(labels);
        if (_cache.Checklist(id) is { } items) ShowChecklist(items);
        if (_cache.Comments(id) is { } comments) ShowComments(comments);
        if (_cache.History(id) is { } history) ShowHistoryEntries(history);
        if (_cache.Attachments(id) is { } cached) ShowAttachments(cached);
        if (_cache.Links(id) is { } cachedLinks) ShowLinks(cachedLinks);
        RestoreDrafts();
        PeopleEditor.ShowCached();
        // Task people are shown only when the editor's cached restore produced at least one
        // person.
        if (PeopleEditor.People.Count > 0) ShowTaskPeople();
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        // Only attachments, people, links and board labels swallow ServerUnavailableException; a
        // failure of columns, checklist, comments or history shows what the cache kept instead,
        // after all the loads finish.
        try
        {
            await Task.WhenAll(LoadColumnsAsync(),
                LoadChecklistAsync(),
                LoadCommentsAsync(),
                WhenOnlineAsync(LoadAttachmentsAsync),
                WhenOnlineAsync(LoadPeopleAsync),
                WhenOnlineAsync(LoadLinksAsync),
                WhenOnlineAsync(LoadBoardLabelsAsync),
                LoadHistoryAsync());
        }
        catch (ServerUnavailableException)
        {
            ShowCached();
        }
    }

    /// <summary>Loads a part of the conversation, leaving it as on screen when the network is gone.</summary>
    private static async Task WhenOnlineAsync(Func<Task> load)
    {
        // Other exceptions still propagate; only the unreachable-server case is silenced, leaving
        // that part as it was.
        try { await load(); }
        catch (ServerUnavailableException) { }
    }

    private async Task LoadHistoryAsync()
    {
        ShowHistoryEntries(await _queries.GetHistoryAsync(Card.Task.Id));
    }

    private void ShowHistoryEntries(List<ActivityLogEntry> entries)
    {
        // A new entry becomes its own item, and an existing entry with the same Id is always
        // treated as unchanged.
        CollectionSync.SyncBy(History, entries,
            e => e.Id, e => e.Id, e => e, (_, _) => true);
        RebuildFeed();
    }

    private async Task LoadCommentsAsync()
    {
        // Both requests start before either is awaited, so they run at the same time, and the page
        // is shown without waiting for the pinned fetch.
        var firstPage = _comments.GetAsync(Card.Task.Id, limit: 50);
        // The pinned notice is a separate fetch; it may lag the rest by a beat.
        var pinned = LoadPinnedAsync();
        var page = await firstPage;
        ShowComments(page);
        await pinned;
    }

    private void ShowComments(List<TaskComment> page)
    {
        // Authors whose comment just arrived are no longer typing.
        foreach (var author in page.Where(c => c.CreatedAt > DateTime.UtcNow - TypingShownFor)
                                   .Select(c => c.AuthorUserId).Distinct())
            StopTyping(author);
        // When this page is full, the conversation may start earlier than its oldest comment.
        var older = page.Count == 50
            ? Comments.Select(c => c.Comment).Where(c => c.CreatedAt < page[^1].CreatedAt).ToList()
            : [];
        // Sending comments that this page now holds are no longer pending.
        _sending.RemoveAll(s => s.SentId is { } id && page.Any(c => c.Id == id));
        // Sending stays first so a concurrent reload can't drop or move it.
        var sending = _sending.ToDictionary(s => s.Comment.Id);
        // The sequence handed over is sending items, then the page, then the kept older comments,
        // which gives the newest-first order. A sending comment reuses its existing view model
        // instead of a fresh one from ToItem. An old item counts as unchanged when it holds the
        // same comment object or equal data.
        CollectionSync.SyncBy(
            Comments,
            _sending.Select(s => s.Comment).Concat(page).Concat(older),
            c => c.Comment.Id, c => c.Id,
            comment => sending.GetValueOrDefault(comment.Id) ?? ToItem(comment),
            (old, comment) => ReferenceEquals(old.Comment, comment)
                              || CollectionSync.SameData(old.Comment, comment));
        // If older comments were kept, the flag from the earlier load still applies. Otherwise a
        // full page of 50 means more may exist, and a page of 30 means the start has been reached.
        HasOlderComments = older.Count > 0 ? HasOlderComments : page.Count == 50;
        RebuildFeed();
    }

    [RelayCommand]
    private async Task LoadOlderCommentsAsync()
    {
        // The oldest shown comment is the paging cursor, so with nothing shown there is nothing to
        // page from.
        if (Comments.Count == 0) return;
        var older = await _comments.GetAsync(Card.Task.Id,
            before: Comments[^1].Comment.CreatedAt, limit: 50);
        // Items are appended because the list runs newest first, so this page belongs below the
        // current last one.
        foreach (var comment in older) Comments.Add(ToItem(comment));
        // A short page means the conversation's start has been reached.
        HasOlderComments = older.Count == 50;
        RebuildFeed();
    }

    /// <summary>Shows the comment being sent, marked as sending, before the server confirms it.</summary>
    private CommentItemViewModel ShowSending(string body)
    {
        // The author's name and avatar come from the people editor when _userId is among them.
        // Otherwise a placeholder name is used.
        var mine = PeopleEditor.People.FirstOrDefault(p => p.Person.UserId == _userId);
        var name = mine?.Person.Name ?? L.T("Você (enviando…)");
        // The Id is a fresh Guid and not the server's, so the item is matched later through its
        // SentId.
        var comment = new TaskComment
        {
            Id = Guid.NewGuid(),
            TaskId = Card.Task.Id,
            AuthorUserId = _userId,
            AuthorName = name,
            Body = body.Trim(),
            CreatedAt = DateTime.UtcNow
        };
        // Delete and edit are off, so a comment that is still sending cannot be changed before the
        // server has it.
        var item = new CommentItemViewModel(comment, mine?.Avatar ?? new AvatarViewModel(name),
            isMine: true, canDelete: false, canEdit: false) { IsSending = true };
        // It goes at index 0 of both lists, so it appears first and ShowComments keeps it first on
        // the next reload.
        _sending.Insert(0, item);
        Comments.Insert(0, item);
        RebuildFeed();
        return item;
    }

    /// <summary>Drops a comment that did not reach the server.</summary>
    private void RemoveSending(CommentItemViewModel item)
    {
        _sending.Remove(item);
        Comments.Remove(item);
        RebuildFeed();
    }

    /// <summary>
    /// Shows a change to a comment there and then, without waiting for the server;
    /// returns the action that reverts it.
    /// </summary>
    private Action ShowChanged(CommentItemViewModel item, Action<TaskComment> change)
    {
        // The copy is what gets changed, so the original comment is left as it was and the undo
        // can put it back unchanged.
        var original = item.Comment;
        var probe = new TaskComment
        {
            Id = original.Id, TaskId = original.TaskId,
            AuthorUserId = original.AuthorUserId, AuthorName = original.AuthorName,
            AuthorPhotoUpdatedAt = original.AuthorPhotoUpdatedAt,
            Body = original.Body, CreatedAt = original.CreatedAt,
            EditedAt = original.EditedAt, DeletedAt = original.DeletedAt
        };
        change(probe);
        var changed = ToItem(probe);
        Swap(item, changed);
        return () => Swap(changed, item);

        // If the item has left Comments in the meantime, for example after a reload, nothing is
        // replaced, but the feed is still rebuilt.
        void Swap(CommentItemViewModel from, CommentItemViewModel to)
        {
            var index = Comments.IndexOf(from);
            if (index >= 0) Comments[index] = to;
            RebuildFeed();
        }
    }

    private bool CanSend() => !IsSending;

    /// <summary>Uploads the files; returns how many worked, and keeps any error for the sheet.</summary>
    private async Task<int> UploadFilesAsync(Guid commentId, IReadOnlyList<PendingFile> files)
    {
        // RunTransferAsync clears AttachmentError when it starts, so the value read after each
        // file is that file's error alone. With three files where the second fails, this returns 2
        // and keeps one message.
        var errors = new List<string>();
        var sent = 0;
        foreach (var file in files)
        {
            await RunTransferAsync(L.T("Enviando {0}", file.Name),
                async (status, cancellation) =>
                {
                    status(L.T("Enviando {0}", file.Name));
                    await using var data = await file.Open();
                    await _attachments.UploadAsync(Card.Task.Id, commentId, file.Name, data,
                        status, cancellation);
                    // The count grows only after an upload completes; a failed or cancelled upload
                    // is caught inside RunTransferAsync and skipped.
                    sent++;
                });
            if (AttachmentError != null) errors.Add(AttachmentError);
        }

        // The errors of all files are joined one per line, replacing the per-file value left by
        // the last transfer.
        AttachmentError = errors.Count > 0 ? string.Join("\n", errors) : null;
        return sent;
    }

    /// <summary>Files queued in the composer, uploaded together with whatever is typed there.</summary>
    public ObservableCollection<PendingFile> PendingFiles { get; } = [];

    /// <summary>Puts a file beside the message, refusing one too big to upload to this space.</summary>
    public void AddPendingFile(string name, long sizeBytes, Func<Task<Stream>> open)
    {
        // A refused file leaves its message in AttachmentError, while a file that fits clears any
        // earlier message.
        AttachmentError = TooBig(name, sizeBytes);
        if (AttachmentError == null) PendingFiles.Add(new PendingFile(name, sizeBytes, open));
    }

    /// <summary>
    /// Explains why a file is over the attachment limit, naming the free plan's limit when the
    /// plan sets it; null when the file fits.
    /// </summary>
    private string? TooBig(string name, long sizeBytes)
    {
        var limit = AttachmentLimit;
        // Without a known limit every file fits. A file exactly at MaxBytes also fits, because
        // only a larger size is refused.
        if (limit == null || sizeBytes <= limit.MaxBytes) return null;

        var size = AttachmentItemViewModel.FormatSize(sizeBytes);
        var max = AttachmentItemViewModel.FormatSize(limit.MaxBytes);
        return limit.ByPlan
            ? L.T("\"{0}\" tem {1}. No plano grátis os anexos têm até {2}; assine para enviar arquivos maiores.", name, size, max)
            : L.T("\"{0}\" tem {1} e passa do limite de {2} por arquivo.", name, size, max);
    }

    /// <summary>
    /// Uploads an image typed in the composer, returning the markdown to insert at the
    /// composer's cursor, so the image renders inline and the file is kept as an attachment.
    /// </summary>
    public async Task<string?> UploadImageAsync(string name, long sizeBytes, Func<Task<Stream>> open)
    {
        // One inline image at a time; a second paste during a transfer returns null and inserts
        // nothing.
        if (IsTransferring) return null;
        // Too big must not reach the server - and must not announce an upload it then rejects.
        var tooBig = TooBig(name, sizeBytes);
        if (tooBig != null) { AttachmentError = tooBig; return null; }
        TaskAttachment? uploaded = null;
        await RunTransferAsync(L.T("Enviando {0}", name), async (status, _) =>
        {
            status(L.T("Enviando {0}", name));
            await using var data = await open();
            // A null comment id uploads the image without tying it to a comment.
            uploaded = await _attachments.UploadAsync(Card.Task.Id, null, name, data);
        });
        // A failed or cancelled upload leaves uploaded null, because RunTransferAsync catches the
        // error, so no markdown is returned.
        if (uploaded is not TaskAttachment file) return null;

        // The attachment list is refreshed so the new file shows there; an unreachable server does
        // not stop the markdown from being returned.
        await WhenOnlineAsync(LoadAttachmentsAsync);
        return RichText.ImageMarkdown(name, file.Id);
    }

    /// <summary>
    /// Loads an attached image for display, scaled down to at most 1600 pixels wide.
    /// Cached per attachment, so each image downloads once; a failed load is forgotten
    /// so a later view can try again.
    /// </summary>
    public Task<Bitmap?> LoadImageAsync(Guid attachmentId)
    {
        // The task itself is cached, not the bitmap, so views asking at the same time share one
        // download.
        if (!_images.TryGetValue(attachmentId, out var task))
            _images[attachmentId] = task = DownloadImageAsync(attachmentId);
        return task;
    }

    private async Task<Bitmap?> DownloadImageAsync(Guid attachmentId)
    {
        try
        {
            using var bytes = new MemoryStream();
            await _attachments.DownloadAsync(attachmentId, bytes);
            bytes.Position = 0;
            var bitmap = new Bitmap(bytes);
            // The height is scaled by the same ratio in integer arithmetic. A 3200×2000 image
            // becomes 1600×1000, and a 4000×1 image would give 0, which Math.Max raises to 1.
            if (bitmap.PixelSize.Width <= 1600) return bitmap;

            // The full-size bitmap is disposed once the scaled copy exists, because only the copy
            // is returned.
            using (bitmap)
                return bitmap.CreateScaledBitmap(new PixelSize(
                    1600, Math.Max(1, bitmap.PixelSize.Height * 1600 / bitmap.PixelSize.Width)),
                    BitmapInterpolationMode.HighQuality);
        }
        // A corrupt or unsupported file shows no image; forgetting the miss lets a later view try again.
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex) || ex is ArgumentException or
                                       InvalidOperationException or NotSupportedException)
        {
            _images.Remove(attachmentId);
            return null;
        }
    }

    [RelayCommand]
    private void RemovePendingFile(PendingFile file) => PendingFiles.Remove(file);

    /// <summary>Whether actions can be composed on this task (not while it is archived).</summary>
    public bool CanComposeActions => !Card.IsArchived;

    /// <summary>Whether files can be attached to a comment (not while the task is archived).</summary>
    public bool CanAttachToComment => !Card.IsArchived;

    /// <summary>
    /// Deletes a comment after confirming; its row stays as a "comment removed" note.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task DeleteCommentAsync(CommentItemViewModel item)
    {
        // A comment's attachments go with it, and the question says so.
        var question = item.HasAttachments
            ? L.T("Apagar este comentário e os arquivos dele? Na conversa fica \"comentário removido\".")
            : L.T("Apagar este comentário? Na conversa fica \"comentário removido\".");
        // Declining the confirmation ends the command with no change.
        if (!await DeleteConfirmation.ConfirmDeleteAsync(_dialogs, question, L.T("Apagar"))) return;

        // The note appears as the comment goes; a refused request puts the comment back.
        var undo = ShowChanged(item, c => { c.Body = null; c.DeletedAt = DateTime.UtcNow; });
        // The delete is sent only after the note is shown, so the row changes at once instead of
        // when the server answers.
        try { await _comments.DeleteAsync(item.Comment.Id); }
        // Any failure puts the comment back.
        catch { undo(); throw; }
        // After a successful delete, comments, attachments and history are reloaded, because the
        // comment's files and a history entry change with it.
        await Task.WhenAll(LoadCommentsAsync(), WhenOnlineAsync(LoadAttachmentsAsync),
            LoadHistoryAsync());
    }

    /// <summary>Tells the caller how big an attachment may be before they pick one.</summary>
    public string? MaxAttachmentText => AttachmentLimit switch
    {
        { ByPlan: true } l => L.T("Até {0} por arquivo no plano grátis.", AttachmentItemViewModel.FormatSize(l.MaxBytes)),
        { } l => L.T("Até {0} por arquivo.", AttachmentItemViewModel.FormatSize(l.MaxBytes)),
        _ => null
    };

    private async Task LoadAttachmentsAsync()
    {
        // The file list and the size limit are requested together and awaited as a pair, so
        // reading Result afterwards does not block.
        var listTask = _attachments.GetAsync(Card.Task.Id);
        var spaceTask = _attachments.GetMaxSizeAsync(Card.Task.Id);
        // Without the server the files kept last time show, and the outage goes on to the caller.
        try { await Task.WhenAll(listTask, spaceTask); }
        catch (ServerUnavailableException) when (_cache?.Attachments(Card.Task.Id) is { } kept) { ShowAttachments(kept); throw; }
        // The limit is stored before the list is shown, so size checks and the limit text match
        // the files now on screen.
        AttachmentLimit = spaceTask.Result;
        // Caching happens only when _cache exists, and it happens before display, so ShowCached later
        // sees this same list.
        _cache?.RememberAttachments(Card.Task.Id, listTask.Result);
        ShowAttachments(listTask.Result);
    }

    private void ShowAttachments(List<TaskAttachment> list)
    {
        // Remove rights are fixed when an item is created: only an uploader equal to _userId or the
        // task owner gets them.
        CollectionSync.SyncBy(
            Attachments, list,
            a => a.Attachment.Id, a => a.Id,
            // Only the uploader and the task owner may remove a file.
            a => new AttachmentItemViewModel(a, a.UploadedByUserId == _userId || IsTaskOwner),
            (old, attachment) => CollectionSync.SameData(old.Attachment, attachment));
        // FilesHeader and HasFiles are computed from Attachments, so they are announced by hand
        // after each sync.
        OnPropertyChanged(nameof(FilesHeader));
        OnPropertyChanged(nameof(HasFiles));
        RebuildFeed();
    }

    /// <summary>The tally that derives from the attachments.</summary>
    public string FilesHeader => L.T("Arquivos ({0})", Attachments.Count);
    public bool HasFiles => Attachments.Count > 0;

    /// <summary>
    /// Asks the server for the file's download address and hands it, with the file's name,
    /// to the browser.
    /// </summary>
    public async Task DownloadInBrowserAsync(AttachmentItemViewModel item,
                                             Func<Uri, string, Task> download)
    {
        // Only user-facing errors become AttachmentError; any other exception reaches the caller.
        try
        {
            var url = await _attachments.GetDownloadUrlAsync(item.Attachment.Id);
            await download(url, item.FileName);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            AttachmentError = ex.Message;
        }
    }

    public async Task DownloadAsync(AttachmentItemViewModel item, Stream destination)
    {
        // The destination stream belongs to the caller, and cancelling the transfer stops the
        // download through the token.
        await RunTransferAsync("Baixando " + item.FileName,
            (_, cancellation) => _attachments.DownloadAsync(item.Attachment.Id, destination, cancellation));
    }

    /// <summary>
    /// Only the transfer that is running now can be cancelled, because _transfer is replaced per
    /// transfer and cleared when it ends.
    /// </summary>
    [RelayCommand]
    private void CancelTransfer() => _transfer?.Cancel();

    /// <summary>Removes one of the task's attachments after confirming.</summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task DeleteAttachmentAsync(AttachmentItemViewModel item)
    {
        if (!await DeleteConfirmation.ConfirmDeleteAsync(_dialogs,
                L.T("Remover o anexo \"{0}\"?", item.FileName),
                L.T("Remover")))
        {
            return;
        }

        // There is no change shown before the server answers here. The lists are reloaded only
        // after the delete succeeds, and a failure propagates with the list unchanged; the
        // comments too, since a comment shows its files.
        await _attachments.DeleteAsync(item.Attachment.Id);
        await Task.WhenAll(LoadAttachmentsAsync(), LoadCommentsAsync(), LoadHistoryAsync());
    }

    private async Task RunTransferAsync(string status, Func<Action<string>, CancellationToken, Task> transfer)
    {
        // Each transfer replaces the shared source, so CancelTransfer reaches the one started
        // last.
        var source = new CancellationTokenSource();
        _transfer = source;
        IsTransferring = true;
        TransferStatus = status;
        // Clearing the error first lets callers read AttachmentError afterwards as the result of
        // this transfer alone.
        AttachmentError = null;

        try
        {
            await transfer(text =>
            {
                TransferStatus = text;
            }, source.Token);
            TransferStatus = null;
        }
        catch (OperationCanceledException)
        {
            // A cancelled transfer leaves its status visible instead of clearing it, and records
            // no error.
            TransferStatus = "Cancelado.";
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            TransferStatus = null;
            AttachmentError = ex.Message;
        }
        finally
        {
            // Disposing and clearing in finally makes sure a later CancelTransfer never touches a
            // finished source.
            IsTransferring = false;
            source.Dispose();
            if (_transfer == source) _transfer = null;
        }
    }

    private CommentItemViewModel ToItem(TaskComment comment)
    {
        // Delete and edit follow the same rule: the author equals _userId, or the viewer is the task
        // owner.
        var item = new CommentItemViewModel(
            comment,
            _photos.Avatar(comment.AuthorUserId, comment.AuthorName, comment.AuthorPhotoUpdatedAt),
            isMine: comment.AuthorUserId == _userId,
            canDelete: comment.AuthorUserId == _userId || IsTaskOwner,
            canEdit: comment.AuthorUserId == _userId || IsTaskOwner);
        // Reactions are drawn relative to _userId.
        item.ShowReactions(_userId);
        return item;
    }

    /// <summary>Toggles the reaction a chip shows.</summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task ToggleReactionAsync(ReactionChip chip) => ReactAsync(chip.Item, chip.Emoji);
}
