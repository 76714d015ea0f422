/*
 * Exercises TaskDetailViewModel and its view on a task opened from a card on a signed-in main
 * screen backed by a StandIn server. OpenAsync signs in through AppTestPlatform with a sheet
 * callback that records every sheet and returns its Closed task. It then selects the one board
 * with an id, starts opening a checklist task without awaiting, and waits for the sheet to load.
 * Each test drives the sheet's commands and checks the outcome by reading the task back over the
 * same connection, which the Opened record disposes.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix.Tests.App;

/// <summary>The task sheet as the main screen opens it from a card, against the stand-in.</summary>
[Collection(nameof(AppTestPlatform))]
public class TaskDetailTests
{
    /// <summary>
    /// Runs before each test, clearing shared AppTestPlatform state left by earlier tests in the
    /// collection.
    /// </summary>
    public TaskDetailTests() => AppTestPlatform.Reset();

    /// <summary>
    /// Bundles the opened sheet with its main screen, its connection and the list of every sheet
    /// opened so far; disposing it disposes only the connection.
    /// </summary>
    private sealed record Opened(TaskDetailViewModel Sheet, MainViewModel Main, ServerConnection C, List<SheetViewModel> Sheets) : IDisposable
    {
        /// <summary>
        /// Reads the task fresh from the server by the sheet's task id, so assertions see stored
        /// state rather than the sheet's copy; after a delete this returns null.
        /// </summary>
        public Task<TaskItem?> TaskAsync() => C.TaskQueries.GetTaskAsync(Sheet.Card.Task.Id);
        public void Dispose() => C.Dispose();
    }

    /// <summary>Signed in as Ana, the welcome board's checklist task opened from its card, its sheet loaded.</summary>
    private static async Task<Opened> OpenAsync(StandIn server)
    {
        var sheets = new List<SheetViewModel>();
        // The sheet callback appends each sheet the main screen opens and hands back that sheet's
        // Closed task.
        var (main, c) = await AppTestPlatform.SignedInMainAsync(server, sheets: sheet => { sheets.Add(sheet); return sheet.Closed; });
        // Single fails unless exactly one entry in the board list has a BoardId.
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId is not null));
        // Discarded rather than awaited, because the command keeps running while the sheet is
        // open; by the time the call returns the sheet is already recorded, as the next line
        // requires.
        _ = main.OpenTaskCommand.ExecuteAsync(main.Tasks.First(t => t.HasChecklist));
        var sheet = (TaskDetailViewModel)Assert.Single(sheets);
        // LoadCommand has started by now, so ExecutionTask is set; awaiting it makes sure columns,
        // checklist and comments are filled before the test reads them.
        await sheet.LoadCommand.ExecutionTask!;
        return new Opened(sheet, main, c, sheets);
    }

    /// <summary>Sets an editor and waits for the command its change runs.</summary>
    private static Task Done(CommunityToolkit.Mvvm.Input.IAsyncRelayCommand command) => command.ExecutionTask ?? Task.CompletedTask;

    [AvaloniaFact]
    public async Task Fields_TitleDescriptionPriorityDatesRepetitionLabelsAndCustomFields()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        var today = DateOnly.FromDateTime(DateTime.Now);

        // Revert discards the working title and restores the card's current title without saving
        // anything.
        s.WorkingTitle = "Outro nome";
        s.RevertTitleCommand.Execute(null);
        Assert.Equal(s.Card.Title, s.WorkingTitle);
        s.WorkingTitle = "Novo nome";
        await s.CommitTitleCommand.ExecuteAsync(null);
        // The description has to be in edit mode before the draft is saved.
        s.EditDescriptionCommand.Execute(null);
        s.DescriptionDraft = "Com **nota**";
        await s.SaveDescriptionCommand.ExecuteAsync(null);
        await s.SetPriorityCommand.ExecuteAsync(TaskPriority.High);
        // Dates and repetition are saved by commands that their property setters start; Done
        // awaits the running execution, or returns at once if none was started.
        s.StartDate = today.ToDateTime(TimeOnly.MinValue);
        await Done(s.SaveDatesCommand);
        s.DueDate = today.AddDays(3).ToDateTime(TimeOnly.MinValue);
        await Done(s.SaveDatesCommand);
        // The weekly option is saved first and the interval afterwards, each as its own save, so
        // the stored recurrence ends as weekly every 2.
        s.SelectedRepeat = TaskDetailViewModel.RepeatOptions.Single(r => r.Frequency == RecurrenceFrequency.Weekly);
        await Done(s.SaveRepeatCommand);
        s.RepeatInterval = 2;
        await Done(s.SaveRepeatCommand);
        // The toggle's IsSelected is flipped first, and the command then saves that new state.
        var label = s.LabelToggles.First(l => !l.IsSelected);
        label.IsSelected = true;
        await s.ToggleLabelCommand.ExecuteAsync(label);
        s.EditFieldsCommand.Execute(null);
        var field = s.FieldEditors.First(e => e.Field.Type == FieldType.Select);
        // A select field stores the chosen option's id as text, here the id of the last option.
        field.Value = field.Field.Options[^1].Id.ToString();
        await s.SaveFieldValuesCommand.ExecuteAsync(null);

        var task = (await o.TaskAsync())!;
        Assert.Equal(("Novo nome", "Com **nota**", TaskPriority.High, today, today.AddDays(3)),
            (task.Title, task.Description, task.Priority, task.StartDate, task.DueDate));
        Assert.Equal(new TaskRecurrence(RecurrenceFrequency.Weekly, 2), task.Recurrence);
        Assert.Contains(label.Label.Id, task.LabelIds);
        Assert.Equal(field.Field.Options[^1].Id.ToString(), task.FieldValues[field.Field.Id]);
        Assert.Equal("Novo nome", s.Card.Title);
        // Saving the field values also leaves field edit mode.
        Assert.False(s.IsEditingFields);

        // Each clear starts its own save, and afterwards both dates are null on the server.
        s.ClearDueCommand.Execute(null);
        await Done(s.SaveDatesCommand);
        s.ClearStartCommand.Execute(null);
        await Done(s.SaveDatesCommand);
        task = (await o.TaskAsync())!;
        Assert.Equal((null, null), (task.StartDate, task.DueDate));
        Assert.Null(s.Error);
    }

    [AvaloniaFact]
    public async Task NumberFields_AreTypedInTheLanguagesFormatAndKeptInvariant_AndTextIsRefused()
    {
        // In the pt language a dot groups thousands and a comma marks decimals, so the input
        // 1.234,5 means 1234.5.
        L.Current = "pt";
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        var scope = TaskScope.Board(s.Card.Task.BoardId);
        // Adds a Number field named Horas by saving the board's settings with its existing
        // columns, labels and fields plus the new one, then reloads the sheet so an editor for it
        // appears.
        await o.C.Boards.SaveAsync(s.Card.Task.BoardId, new BoardSettings(o.Main.SelectedBoard!.Name, await o.C.BoardQueries.GetColumnsAsync(scope),
            await o.C.BoardQueries.GetLabelsAsync(scope), [.. await o.C.BoardQueries.GetFieldsAsync(scope), new BoardField { Name = "Horas", Type = FieldType.Number }]));
        await s.LoadCommand.ExecuteAsync(null);
        s.EditFieldsCommand.Execute(null);
        var hours = s.FieldEditors.Single(e => e.Field.Name == "Horas");

        // Text that is not a number sets Error, saves nothing and keeps the field editors open.
        hours.Value = "abc";
        await s.SaveFieldValuesCommand.ExecuteAsync(null);
        Assert.NotNull(s.Error);
        Assert.True(s.IsEditingFields);
        hours.Value = "1.234,5";
        await s.SaveFieldValuesCommand.ExecuteAsync(null);

        // The server keeps the invariant form 1234.5, and the editor shows it back in the
        // language's format as 1234,5, without the thousands dot.
        Assert.Equal("1234.5", (await o.TaskAsync())!.FieldValues[hours.Field.Id]);
        s.EditFieldsCommand.Execute(null);
        Assert.Equal("1234,5", s.FieldEditors.Single(e => e.Field.Name == "Horas").Value);
    }

    [AvaloniaFact]
    public async Task ATaskDeletedElsewhere_ClosesItsSheetWithTheServersMessage()
    {
        await using var server = StandIn.Start();
        // dialogs is passed to the main screen, and its Alerts collection is where the not-found
        // message is read back.
        var dialogs = new Yes();
        var sheets = new List<SheetViewModel>();
        var (main, c) = await AppTestPlatform.SignedInMainAsync(server, dialogs, sheet => { sheets.Add(sheet); return sheet.Closed; });
        using var _ = c;
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId is not null));
        var card = main.Tasks[0];
        // Deleting through the connection leaves the card on screen with an id the server no
        // longer knows.
        await c.Tasks.DeleteAsync(card.Task.Id);

        // Awaited here, unlike in OpenAsync, because the sheet closes during loading and that ends
        // the command.
        await main.OpenTaskCommand.ExecuteAsync(card);

        // The sheet is closed, one alert begins with the server's not-found text, and the card is
        // gone from the board.
        Assert.True(Assert.Single(sheets).Closed.IsCompleted);
        Assert.StartsWith("Tarefa não encontrada.", Assert.Single(dialogs.Alerts));
        Assert.DoesNotContain(main.Tasks, t => t.Task.Id == card.Task.Id);
    }

    [AvaloniaFact]
    public async Task AViewOnlyMember_IsRefusedChangesToTheBoardsTasks_UnlessTheTaskIsSharedToEdit()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var (task, boardId) = (o.Sheet.Card.Task, o.Sheet.Card.Task.BoardId!.Value);
        var sheets = new List<SheetViewModel>();
        // A second account signs in on the same server with its own main screen and its own sheet
        // list.
        var (bruno, b) = await AppTestPlatform.SignedInMainAsync(server, sheets: sheet => { sheets.Add(sheet); return sheet.Closed; }, email: "bruno@example.com");
        using var __ = b;
        var brunoId = (await b.Account.GetMeAsync()).Id;
        // The board is shared with View permission, so the second account can see its tasks but
        // not change them.
        await o.C.People.ShareBoardAsync(boardId, brunoId, SharePermission.View);
        // Reloading the main screen brings in the board that was just shared.
        await bruno.LoadAsync();
        await bruno.SelectBoardAsync(bruno.Boards.Single(x => x.BoardId == boardId));
        var opening = bruno.OpenTaskCommand.ExecuteAsync(bruno.Tasks.Single(t => t.Task.Id == task.Id));
        var sheet = (TaskDetailViewModel)Assert.Single(sheets);
        await sheet.LoadCommand.ExecutionTask!;

        sheet.NewChecklistItem = "Do Bruno";
        await sheet.AddChecklistItemCommand.ExecuteAsync(null);

        // The server refuses the new checklist item: the sheet shows the permission message and
        // the owner's checklist total is unchanged.
        Assert.Equal("Você não tem permissão para isso.", sheet.Error);
        Assert.Equal(task.ChecklistTotal, (await o.TaskAsync())!.ChecklistTotal);
        // Creating a task on that board directly is refused too, as UnauthorizedAccessException.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => b.Tasks.CreateAsync(new NewTask("Do Bruno", boardId, task.ColumnId)));
        // Sharing only this task with Edit permission lets the retry go through; NewChecklistItem
        // was not reset by the refusal, so the same text is sent.
        await o.C.People.ShareTaskAsync(task.Id, brunoId, SharePermission.Edit);
        await sheet.AddChecklistItemCommand.ExecuteAsync(null);
        Assert.Equal(task.ChecklistTotal + 1, (await o.TaskAsync())!.ChecklistTotal);
    }

    [AvaloniaFact]
    public async Task StateChanges_ColumnBoardCompletionSnoozeArchiveAssignAndDelete()
    {
        await using var server = StandIn.Start();
        // Registers a second account so it can be invited to the task further down.
        await AppTestPlatform.RegisterAsync(server, "bia@example.com");
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        var today = DateOnly.FromDateTime(DateTime.Now);

        // Setting SelectedColumn starts MoveToColumnCommand, which Done then awaits.
        s.SelectedColumn = s.Columns[1];
        await Done(s.MoveToColumnCommand);
        Assert.Equal(s.Columns[1].Id, (await o.TaskAsync())!.ColumnId);

        await s.CompleteCommand.ExecuteAsync(null);
        Assert.True(s.IsDone);
        // Backdating completion by two days sets the card's CompletedOn to that same date.
        s.CompletedDate = today.AddDays(-2).ToDateTime(TimeOnly.MinValue);
        await Done(s.SetCompletedOnCommand);
        Assert.Equal(today.AddDays(-2), s.Card.CompletedOn);
        await s.ReopenCommand.ExecuteAsync(null);
        Assert.Null((await o.TaskAsync())!.CompletedAt);

        // The Tomorrow snooze sets the due date to today plus one day.
        await s.SnoozeCommand.ExecuteAsync(SnoozeOption.Tomorrow);
        Assert.Equal(today.AddDays(1), (await o.TaskAsync())!.DueDate);
        await s.ArchiveCommand.ExecuteAsync(null);
        Assert.True(s.IsArchived);
        await s.RestoreCommand.ExecuteAsync(null);
        Assert.False(s.IsArchived);

        // Inviting by email adds the account to the assignee choices, making three entries in all.
        s.PeopleEditor.Email = "bia@example.com";
        await s.PeopleEditor.InviteCommand.ExecuteAsync(null);
        Assert.Equal(3, s.Assignees.Count);
        // The invited account is the only entry with a user id other than the task owner's.
        var bia = s.Assignees.Single(a => a.UserId is { } id && id != s.Card.Task.OwnerUserId);
        s.SelectedAssignee = bia;
        await Done(s.AssignCommand);
        Assert.Equal(bia.UserId, (await o.TaskAsync())!.AssignedToUserId);
        Assert.Equal(bia.UserId, s.Card.Task.AssignedToUserId);

        // Choosing the personal board fills its columns in the background, and the loop waits
        // until a target column has been picked.
        s.SelectedMoveBoard = s.MoveBoards.Single(b => b.IsPersonal);
        while (s.SelectedMoveColumn is null) await Task.Delay(10);
        await s.MoveToBoardCommand.ExecuteAsync(null);
        var moved = (await o.TaskAsync())!;
        // The personal board has no id, so the moved task has a null BoardId and sits in that
        // board's first column, which the sheet now lists.
        Assert.Equal((null, s.Columns[0].Id), (moved.BoardId, moved.ColumnId));
        Assert.Null(s.Card.Task.BoardId);

        // Deleting closes the sheet, and the server no longer returns the task.
        await s.DeleteCommand.ExecuteAsync(null);
        Assert.True(s.Closed.IsCompleted);
        Assert.Null(await o.TaskAsync());
        Assert.Null(s.Error);
    }

    [AvaloniaFact]
    public async Task Checklist_AddTickAndRename()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;

        s.NewChecklistItem = "Novo passo";
        await s.AddChecklistItemCommand.ExecuteAsync(null);
        // The first listed item is the one ticked and renamed; the new item is checked only by its
        // text.
        var item = s.Checklist[0];
        item.IsDone = true;
        await s.ToggleChecklistItemCommand.ExecuteAsync(item);
        s.EditChecklistItemCommand.Execute(item);
        // Leading and trailing spaces are trimmed when the item is saved.
        item.EditText = "  Passo renomeado ";
        await s.SaveChecklistItemCommand.ExecuteAsync(item);

        var saved = await o.C.Checklists.GetAsync(s.Card.Task.Id);
        Assert.Contains(saved, i => i.Text == "Novo passo");
        Assert.True(saved.Single(i => i.Id == item.Item.Id) is { IsDone: true, Text: "Passo renomeado" });
        // Adding clears the input box, and after ticking the one item the card counts one done
        // item.
        Assert.Equal(("", 1), (s.NewChecklistItem, s.Card.Task.ChecklistDone));
        Assert.False(item.IsEditing);
    }

    [AvaloniaFact]
    public async Task Checklist_AnEmptyTextDeletesTheItem_AndABlankNewItemAddsNothing()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        var count = s.Checklist.Count;
        var item = s.Checklist[0];

        s.EditChecklistItemCommand.Execute(item);
        // Saving a blank edit deletes the item on the server and removes it from the sheet.
        item.EditText = "   ";
        await s.SaveChecklistItemCommand.ExecuteAsync(item);
        // A new item made only of spaces is never sent, so the count drops by exactly one.
        s.NewChecklistItem = "  ";
        await s.AddChecklistItemCommand.ExecuteAsync(null);

        var saved = await o.C.Checklists.GetAsync(s.Card.Task.Id);
        Assert.Equal(count - 1, saved.Count);
        Assert.DoesNotContain(saved, i => i.Id == item.Item.Id);
        Assert.DoesNotContain(item, s.Checklist);
    }

    [AvaloniaFact]
    public async Task Comments_SendWithAReplyAndAFile_ReactPinEditHistoryDeleteAndLoadOlder()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        // Fifty comments added straight through the connection fill more than the sheet's first
        // page, so older ones stay unloaded until asked for.
        for (var i = 0; i < 50; i++) await o.C.Comments.AddAsync(s.Card.Task.Id, $"antigo {i}");

        s.NewComment = "Primeiro";
        await s.SendCommentCommand.ExecuteAsync(null);
        // Newest comments come first, so the comment just sent is at index 0.
        var first = s.Comments[0];
        s.ReplyCommand.Execute(first);
        first.Draft = "Resposta";
        // The pending file goes out with the next inline submission, so the reply carries it as
        // its only attachment.
        s.AddPendingFile("notas.txt", 5, () => Task.FromResult<Stream>(new MemoryStream("notas"u8.ToArray())));
        await s.SubmitInlineCommand.ExecuteAsync(first);
        var reply = s.Comments[0];
        Assert.Equal(("Resposta", first.Comment.Id, "notas.txt"),
            (reply.Body, reply.Comment.ReplyToId, Assert.Single(reply.Attachments).FileName));
        Assert.Equal(first.Comment.Id, reply.ReplyTo!.Comment.Id);

        // After the reply, the original comment has moved to index 1.
        await s.ReactAsync(s.Comments[1], "👍");
        Assert.True(Assert.Single(s.Comments[1].Reactions) is { Emoji: "👍", Count: 1, IsMine: true });
        // Pinning adds the comment to PinnedComments, and unpinning from that list empties it.
        await s.TogglePinCommand.ExecuteAsync(s.Comments[1]);
        Assert.True(s.Comments[1].IsPinned);
        Assert.Equal(first.Comment.Id, Assert.Single(s.PinnedComments).Comment.Id);
        await s.UnpinCommentCommand.ExecuteAsync(s.PinnedComments[0]);
        Assert.Empty(s.PinnedComments);

        // In edit mode the same inline draft and SubmitInline save an edit to the comment instead
        // of posting a reply.
        s.EditCommentCommand.Execute(s.Comments[1]);
        s.Comments[1].Draft = "Primeiro, editado";
        await s.SubmitInlineCommand.ExecuteAsync(s.Comments[1]);
        var edited = s.Comments.Single(c => c.Comment.Id == first.Comment.Id);
        // Opening the history loads a single revision that holds the previous body.
        await s.ToggleHistoryCommand.ExecuteAsync(edited);
        Assert.Equal(("Primeiro, editado", "Primeiro"), (edited.Body, Assert.Single(edited.Revisions).Body));

        await s.DeleteCommentCommand.ExecuteAsync(edited);
        // A deleted comment stays in the list, marked as removed.
        Assert.True(s.Comments.Single(c => c.Comment.Id == first.Comment.Id).IsRemoved);

        Assert.True(s.HasOlderComments);
        await s.LoadOlderCommentsCommand.ExecuteAsync(null);
        // 52 is the 50 older comments plus the two sent from the sheet, and after that there is
        // nothing older left to load.
        Assert.Equal(52, s.Comments.Count);
        Assert.False(s.HasOlderComments);
        Assert.Null(s.CommentError);
    }

    [AvaloniaFact]
    public async Task Attachments_AddPreviewDownloadAndDelete()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        // Writes a real 40 by 30 PNG to a unique temp path so the sheet reads an actual file and
        // can flag it as an image.
        var path = Path.Combine(Path.GetTempPath(), $"raltalix-{Guid.NewGuid():N}.png");
        var png = new Avalonia.Media.Imaging.WriteableBitmap(new Avalonia.PixelSize(40, 30), new Avalonia.Vector(96, 96));
        png.Save(path);
        try
        {
            // Files are queued as pending and uploaded when the comment is sent; the temp file is
            // deleted afterwards whether or not that works.
            await s.AddFilesAsync([path]);
            await s.SendCommentCommand.ExecuteAsync(null);
        }
        finally { File.Delete(path); }

        var file = Assert.Single(s.Attachments);
        Assert.Equal((Path.GetFileName(path), true), (file.FileName, file.IsImage));
        // The preview id loads an image, and the download copies exactly the number of bytes
        // stored for the attachment.
        Assert.NotNull(await s.LoadImageAsync(file.PreviewId));
        using var copy = new MemoryStream();
        await s.DownloadAsync(file, copy);
        Assert.Equal(file.Attachment.SizeBytes, copy.Length);

        await s.DeleteAttachmentCommand.ExecuteAsync(file);
        Assert.Empty(s.Attachments);
        Assert.Empty(await o.C.Attachments.GetAsync(s.Card.Task.Id));
        Assert.Null(s.AttachmentError);
    }

    [AvaloniaFact]
    public async Task Attachments_AFileOverThePlansLimitIsRefusedBeforeUpload()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        Assert.True(s.AttachmentLimit!.ByPlan);

        // The reader throws if it is ever called, so the checks below also show the file is
        // refused without being read.
        s.AddPendingFile("grande.bin", s.AttachmentLimit.MaxBytes + 1, () => throw new InvalidOperationException("read"));

        // The error names the file and the free plan, nothing is queued, and sending afterwards
        // uploads nothing.
        Assert.Contains("grande.bin", s.AttachmentError);
        Assert.Contains("plano grátis", s.AttachmentError);
        Assert.Empty(s.PendingFiles);
        await s.SendCommentCommand.ExecuteAsync(null);
        Assert.Empty(await o.C.Attachments.GetAsync(s.Card.Task.Id));
    }

    [AvaloniaFact]
    public async Task Links_ParentSubtaskBlockersAndOpeningALinkedTask()
    {
        await using var server = StandIn.Start();
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        // The first two link candidates are used as the parent and the blocker.
        var (parent, blocker) = (s.LinkCandidates[0], s.LinkCandidates[1]);

        // Setting SelectedParent saves the link and then clears the picker.
        s.SelectedParent = parent;
        await Done(s.SetParentCommand);
        Assert.Equal(parent.Task.Id, s.Parent!.Id);
        Assert.Null(s.SelectedParent);
        await s.DetachFromParentCommand.ExecuteAsync(null);
        Assert.Null(s.Parent);

        s.NewSubtask = "Sub um";
        await s.AddSubtaskCommand.ExecuteAsync(null);
        s.SelectedBlocker = blocker;
        await Done(s.AddBlockerCommand);
        var links = await o.C.Links.GetAsync(s.Card.Task.Id);
        Assert.Equal("Sub um", Assert.Single(links.Subtasks).Title);
        Assert.Equal(blocker.Task.Id, Assert.Single(s.BlockedBy).Id);
        await s.RemoveBlockerCommand.ExecuteAsync(s.BlockedBy[0]);
        Assert.Empty((await o.C.Links.GetAsync(s.Card.Task.Id)).BlockedBy);

        // Opening a linked task adds a second sheet; the loop polls for it for at most about five
        // seconds.
        _ = s.OpenLinkedCommand.ExecuteAsync(s.Subtasks[0]);
        for (var i = 0; i < 100 && o.Sheets.Count < 2; i++) await Task.Delay(50);
        var opened = (TaskDetailViewModel)o.Sheets[^1];
        Assert.Equal(links.Subtasks[0].Id, opened.Card.Task.Id);
        await opened.LoadCommand.ExecutionTask!;
        // The subtask's own sheet shows the first task as its parent.
        Assert.Equal(s.Card.Task.Id, opened.Parent!.Id);
    }

    [AvaloniaFact]
    public async Task TaskDetailView_RendersAChecklistACommentAndAnAttachment_AndCopiesTheId()
    {
        await using var server = StandIn.Start();
        await AppTestPlatform.RegisterAsync(server, "bia@example.com");
        using var o = await OpenAsync(server);
        var s = o.Sheet;
        // A colleague not on the task: the people editor's picker shows, nothing chosen.
        var other = o.Main.Tasks.First(t => t.Task.Id != s.Card.Task.Id);
        // Once the second account shares another task with this user, reloading the people editor
        // lists that account, so HasColleagues turns true.
        await o.C.People.InviteToTaskAsync(other.Task.Id, "bia@example.com", SharePermission.Edit);
        await s.PeopleEditor.LoadAsync();
        Assert.True(s.PeopleEditor.HasColleagues);
        s.NewComment = "Um comentário";
        s.AddPendingFile("notas.txt", 5, () => Task.FromResult<Stream>(new MemoryStream("notas"u8.ToArray())));
        await s.SendCommentCommand.ExecuteAsync(null);

        // Warnings replaces Avalonia's global log sink while the view is shown and laid out, so
        // warnings raised then can be asserted empty; the old sink is put back even if showing
        // throws.
        var warnings = new Warnings();
        var previous = Logger.Sink;
        Logger.Sink = warnings;
        var view = new TaskDetailView { DataContext = s };
        var window = new Window { Width = 1400, Height = 900, Content = view };
        try
        {
            window.Show();
            Dispatcher.UIThread.RunJobs();
        }
        finally
        {
            Logger.Sink = previous;
        }

        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(s.Checklist[0].Text, texts);
        Assert.Contains("notas.txt", texts);
        // Comment bodies are rendered by RichTextView rather than a TextBlock, so they are looked
        // up separately.
        Assert.Contains(window.GetVisualDescendants().OfType<RichTextView>(), r => r.Text == "Um comentário");
        Assert.Empty(warnings.Messages);

        // Tapping the badge copies the task id as text to the window's clipboard.
        var badge = window.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("badge"));
        badge.RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null!));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(s.Card.Task.Id.ToString(), await window.Clipboard!.TryGetTextAsync());
    }
}
