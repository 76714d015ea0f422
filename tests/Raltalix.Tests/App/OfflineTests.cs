/*
 * Runs the signed-in main view model against a StandIn server through a Link handler that a test
 * can switch to fail like an unreachable server. SignedInAsync installs that handler through
 * AppPlatform.CreateHttpHandler before signing in, so the connection's requests pass through it.
 * The tests then set Link.Down to cut the server off and clear it to bring the server back. While
 * the link is down, the tests expect reads to come from the cache and changes to wait in the
 * connection's outbox, counted by Sync.PendingCount. After SyncAsync, they check on the server
 * that every change arrived. Until polls for effects that commands start without awaiting them.
 */
using Avalonia.Headless.XUnit;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.Services.Offline;
using Raltalix.ViewModels;

namespace Raltalix.Tests.App;

/// <summary>Work without the server: the cache shown, the outbox kept and sent when the server answers again.</summary>
[Collection(nameof(AppTestPlatform))]
public class OfflineTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one.
    /// </summary>
    public OfflineTests() => AppTestPlatform.Reset();

    /// <summary>The line to the stand-in: while Down, every request fails as an unreachable server does.</summary>
    private sealed class Link() : DelegatingHandler(new SocketsHttpHandler())
    {
        /// <summary>
        /// This is checked once per request before it is sent, so setting it affects later requests
        /// and not one already in flight.
        /// </summary>
        public bool Down { get; set; }
        /// <summary>Goes down once a file's upload is completed.</summary>
        public bool DownAfterAFile { get; set; }
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // The throw sits inside the conditional expression, so a down link never reaches the
            // inner handler, and callers see an HttpRequestException instead of a response.
            var response = Down ? throw new HttpRequestException("down") : await base.SendAsync(request, ct);
            // This runs after the response has arrived, so the completing request still succeeds
            // and only the requests after it fail. Because of the |=, the link stays down until a
            // test clears Down. For example, with two pending files, the first file's /complete
            // call succeeds and every request for the second file throws.
            Down |= DownAfterAFile && request.RequestUri!.AbsolutePath.EndsWith("/complete");
            return response;
        }
    }

    private sealed record Signed(MainViewModel Main, ServerConnection C, Link Link, Yes Dialogs, List<SheetViewModel> Sheets, BoardOption Board);

    /// <summary>Ana signed in over a link that can go down, the welcome board loaded.</summary>
    private static async Task<Signed> SignedInAsync(StandIn server)
    {
        var link = new Link();
        // This must be set before signing in so the connection is built over this link. The lambda
        // always returns the same instance, so flipping Down affects every request.
        AppPlatform.CreateHttpHandler = () => link;
        var (dialogs, sheets) = (new Yes(), new List<SheetViewModel>());
        // The sheet callback records each opened sheet and returns its Closed task. An opened
        // sheet therefore keeps its open command pending until the sheet closes, and OpenAsync
        // reads the newest entry of this list.
        var (main, c) = await AppTestPlatform.SignedInMainAsync(server, dialogs, sheet => { sheets.Add(sheet); return sheet.Closed; });
        var board = main.Boards.Single(b => b.BoardId is not null);
        await main.SelectBoardAsync(board);
        return new(main, c, link, dialogs, sheets, board);
    }

    private static async Task<TaskDetailViewModel> OpenAsync(Signed s, TaskCardViewModel card)
    {
        // The task is not awaited because the open command only finishes when the sheet closes.
        // The next line relies on the sheet having been added before the command first yields.
        _ = s.Main.OpenTaskCommand.ExecuteAsync(card);
        var sheet = (TaskDetailViewModel)s.Sheets[^1];
        await sheet.LoadCommand.ExecutionTask!;
        return sheet;
    }

    private static async Task Until(Func<bool> done)
    {
        // This polls at most 200 times, 25 ms apart, which is about five seconds. It returns
        // quietly on a timeout and leaves the failure to the assertions that follow.
        for (var i = 0; i < 200 && !done(); i++) await Task.Delay(25);
    }

    [AvaloniaFact]
    public async Task WithoutTheServer_TheCacheShows_AndTheChangesAreSentInOrderWhenItAnswers()
    {
        await using var server = StandIn.Start();
        var s = await SignedInAsync(server);
        using var _ = s.C;
        var (main, c) = (s.Main, s.C);
        var titles = main.Tasks.Select(t => t.Title).ToList();
        var card = main.Tasks.First(t => t.HasChecklist);
        var online = await OpenAsync(s, card);
        // The file is uploaded directly through the connection, and the sheet is then reloaded so
        // the online view includes it before the link goes down.
        await c.Attachments.UploadAsync(card.Task.Id, null, "antes.txt", new MemoryStream("antes"u8.ToArray()));
        await online.LoadCommand.ExecuteAsync(null);

        s.Link.Down = true;
        // Reselecting the board with the link down forces a fetch that fails. The test expects
        // that failure in Main.Error while the tasks and the sheet still show the earlier data.
        await main.SelectBoardAsync(s.Board);
        var cached = await OpenAsync(s, card);
        await Until(() => main.Error is not null);
        Assert.StartsWith("Sem conexão com o servidor", main.Error);
        Assert.Equal(titles, main.Tasks.Select(t => t.Title));
        Assert.Equal(online.Checklist.Select(i => i.Item.Text), cached.Checklist.Select(i => i.Item.Text));
        Assert.Equal("antes.txt", Assert.Single(cached.Attachments).Attachment.FileName);

        var (todo, doing) = (main.Columns[0].Column.Id, main.Columns[1].Column.Id);
        // A task created offline gets a local id (bread). The last assertion expects the synced
        // task to carry a different id.
        await main.CreateTaskAsync(main.Columns[0], "Comprar pão");
        var bread = main.Tasks.Single(t => t.Title == "Comprar pão").Task.Id;
        var item = cached.Checklist.First(i => !i.IsDone);
        item.IsDone = true;
        await cached.ToggleChecklistItemCommand.ExecuteAsync(item);
        cached.NewComment = "Sem rede";
        // The size of 5 matches the five bytes the stream factory yields.
        cached.AddPendingFile("notas.txt", 5, () => Task.FromResult<Stream>(new MemoryStream("notas"u8.ToArray())));
        await cached.SendCommentCommand.ExecuteAsync(null);
        await main.PlaceTaskAsync(bread, doing, null);
        Assert.Equal(doing, main.Tasks.Single(t => t.Title == "Comprar pão").Task.ColumnId);
        Assert.Equal("Sem rede\n📎 notas.txt", cached.Comments[0].Body);
        // Four actions were queued while the link was down: create, checklist toggle, comment with
        // a file, and move.
        Assert.Equal(4, c.Sync.PendingCount);

        s.Link.Down = false;
        // The move refers to the task created offline, so the replay has to keep the queued order
        // for the move to succeed.
        await main.SyncAsync();
        Assert.Equal(0, c.Sync.PendingCount);
        var tasks = await c.TaskQueries.GetTasksAsync(s.Board.Scope, TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        Assert.Equal(doing, tasks.Single(t => t.Title == "Comprar pão").ColumnId);
        Assert.True((await c.Checklists.GetAsync(card.Task.Id)).Single(i => i.Id == item.Item.Id).IsDone);
        var comment = (await c.Comments.GetAsync(card.Task.Id)).Single(x => x.Body == "Sem rede");
        Assert.Contains(await c.Attachments.GetAsync(card.Task.Id), a => a.CommentId == comment.Id && a.FileName == "notas.txt");
        Assert.Empty(s.Dialogs.Alerts);
        Assert.Null(main.Error);
        // The card now holds the server's id instead of the local one, which shows that the view
        // swapped in the synced task.
        Assert.Contains(main.Tasks, t => t.Title == "Comprar pão" && t.Task.Id != bread && t.Task.ColumnId == doing);
    }

    /// <summary>
    /// A bulk archive is not queued. The failure comes back as a single alert, and the selected
    /// card stays in Main.Tasks.
    /// </summary>
    [AvaloniaFact]
    public async Task ABulkArchiveWithoutTheServer_IsReported_AndTheCardsComeBack()
    {
        await using var server = StandIn.Start();
        var s = await SignedInAsync(server);
        using var _ = s.C;
        var card = s.Main.Columns[0].Tasks[0];
        s.Main.ToggleSelectingCommand.Execute(null);
        s.Main.SelectTaskCommand.Execute(card);

        s.Link.Down = true;
        await s.Main.BulkArchiveCommand.ExecuteAsync(null);

        Assert.StartsWith("Sem conexão com o servidor", Assert.Single(s.Dialogs.Alerts));
        Assert.Contains(s.Main.Tasks, t => t.Task.Id == card.Task.Id);
    }

    [AvaloniaFact]
    public async Task AFileCommentCutOffByAnOutage_KeepsTheFilesSentBefore()
    {
        await using var server = StandIn.Start();
        var s = await SignedInAsync(server);
        using var _ = s.C;
        var card = s.Main.Tasks[0];
        var sheet = await OpenAsync(s, card);
        s.Link.Down = true;
        foreach (var name in new[] { "um.txt", "dois.txt" })
            sheet.AddPendingFile(name, 2, () => Task.FromResult<Stream>(new MemoryStream("ok"u8.ToArray())));
        await sheet.SendCommentCommand.ExecuteAsync(null);

        (s.Link.Down, s.Link.DownAfterAFile) = (false, true);
        await s.Main.SyncAsync();
        // A single outbox entry with a single remaining file shows that the first file was removed
        // from the entry once its upload completed. Deleting the kept copy of the second file
        // leaves it unsendable, and the final sync must still post the comment with only the first
        // file.
        File.Delete(OfflineFiles.PathOf(Assert.Single(Assert.Single(s.C.Store.Outbox).Files))!);
        (s.Link.Down, s.Link.DownAfterAFile) = (false, false);
        await s.Main.SyncAsync();

        Assert.Equal(0, s.C.Sync.PendingCount);
        Assert.Equal("um.txt", Assert.Single(await s.C.Attachments.GetAsync(card.Task.Id), a => a.CommentId is not null).FileName);
        Assert.Single(await s.C.Comments.GetAsync(card.Task.Id));
    }

    [AvaloniaFact]
    public async Task AChangeTheServerRefusesOnSync_IsReported_AndLeavesTheOutbox()
    {
        await using var server = StandIn.Start();
        var s = await SignedInAsync(server);
        using var _ = s.C;
        var taskId = s.Main.Tasks.First(t => t.HasChecklist).Task.Id;
        var item = (await s.C.Checklists.GetAsync(taskId))[0];

        s.Link.Down = true;
        // The toggle is queued while the link is down. Once the link is up, the delete goes
        // through directly, so on sync the queued toggle targets an item the server no longer has.
        await s.C.Checklists.SetDoneAsync(item.Id, !item.IsDone);
        s.Link.Down = false;
        await s.C.Checklists.DeleteAsync(item.Id);
        await s.Main.SyncAsync();
        await Until(() => s.Dialogs.Alerts.Count > 0);

        // The refused change is dropped from the outbox instead of being kept for retry, and the
        // alert names the item's text.
        Assert.Equal(0, s.C.Sync.PendingCount);
        Assert.Contains(item.Text, Assert.Single(s.Dialogs.Alerts));
    }
}
