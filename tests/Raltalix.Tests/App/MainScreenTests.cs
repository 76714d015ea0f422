/*
 * Checks the main screen against a StandIn server: the board list and what each board shows, quick
 * add, card placement, the column menu, board creation from a template, the board limit, and
 * opening a task from a notification. Each test signs in through SignedInAsync. Dialogs are
 * answered by Yes, and each sheet the screen shows is handed to an optional callback, which acts
 * on it and then awaits its Closed task. Results are read back with ColumnsAsync and TasksAsync on
 * the connection, and the two AvaloniaFact render tests also check that no warning was logged.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix.Tests.App;

[Collection(nameof(AppTestPlatform))]
public class MainScreenTests
{
    /// <summary>
    /// Reset runs before each test, since xUnit builds a new instance for every test in this
    /// collection.
    /// </summary>
    public MainScreenTests() => AppTestPlatform.Reset();

    private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>A new account on the stand-in, signed in, with its main screen loaded.</summary>
    private static Task<(MainViewModel Main, ServerConnection Server)> SignedInAsync(
        StandIn server, Func<SheetViewModel, Task>? sheets = null, Yes? dialogs = null) =>
        AppTestPlatform.SignedInMainAsync(server, dialogs, sheets);

    /// <summary>
    /// The welcome board is the only entry with a BoardId on a new account.
    /// </summary>
    private static BoardOption Welcome(MainViewModel main) => main.Boards.Single(b => b.BoardId is not null);

    /// <summary>
    /// A null board id stands for the personal board, as the personal-board tests below use it.
    /// </summary>
    private static async Task<List<BoardColumn>> ColumnsAsync(ServerConnection c, Guid? boardId) =>
        await c.BoardQueries.GetColumnsAsync(TaskScope.Board(boardId));

    private static async Task<List<TaskItem>> TasksAsync(ServerConnection c, TaskScope scope, TaskListFilter filter = TaskListFilter.Active) =>
        await c.TaskQueries.GetTasksAsync(scope, filter, Today);

    [Fact]
    public async Task Boards_ListEveryEntry_AndSwitchingShowsEachOnesColumnsAndCards()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;

        // A new session starts on the personal board, and the list order is checked exactly.
        Assert.True(main.SelectedBoard!.IsPersonal);
        Assert.Equal(["Todos os quadros", "Meu dia", "Compartilhadas comigo", "Meu Quadro", "Comece por aqui"], main.Boards.Select(b => b.Name));

        var welcome = Welcome(main);
        await main.SelectBoardAsync(welcome);
        Assert.Equal((await ColumnsAsync(c, welcome.BoardId)).Select(col => col.Name), main.Columns.Select(col => col.Column.Name));
        var tasks = await TasksAsync(c, welcome.Scope);
        // The column counts add up to the number of active tasks the server lists for the board.
        Assert.Equal(tasks.Count, main.Columns.Sum(col => col.Count));
        // The welcome board is seeded with at least one card that has both labels and a due date.
        Assert.Contains(main.Tasks, card => card.HasLabels && card.HasDueDate);

        // The all-boards entry is told apart from the my-day and shared entries, which also report
        // IsAllBoards.
        await main.SelectBoardAsync(main.Boards.Single(b => b.IsAllBoards && !b.IsMyDay && !b.IsSharedTasks));
        Assert.Equal((await TasksAsync(c, TaskScope.All)).Count, main.Tasks.Count);

        await main.SelectBoardAsync(main.Boards.Single(b => b.IsMyDay));
        Assert.NotEmpty(main.Tasks);
        // Every card shown on "Meu dia" satisfies MyDay.Includes for its owner and today.
        Assert.All(main.Tasks, card => Assert.True(MyDay.Includes(card.Task, card.Task.OwnerUserId, Today)));

        await main.SelectBoardAsync(main.Boards.Single(b => b.IsSharedTasks));
        // A new account has no shared tasks, so the shared entry shows no cards and no columns.
        Assert.Empty(main.Tasks);
        Assert.Empty(main.Columns);
    }

    [Fact]
    public async Task QuickAdd_ReadsDateAndPriorityFromTheTitle_AndAnEmptyTitleAddsNothing()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        var column = main.Columns[0];

        column.StartAddCommand.Execute(null);
        // "tomorrow" becomes a due date of Today plus one day, and "!high" becomes High priority;
        // both are removed from the title.
        column.NewTitle = "Pay rent tomorrow !high";
        await column.AddCommand.ExecuteAsync(null);
        column.NewTitle = "   ";
        // A blank title adds nothing, so the server holds exactly one task on the personal board.
        await column.AddCommand.ExecuteAsync(null);

        var task = Assert.Single(await TasksAsync(c, TaskScope.Board(null)));
        Assert.Equal(("Pay rent", Today.AddDays(1), TaskPriority.High, column.Column.Id), (task.Title, task.DueDate, task.Priority, task.ColumnId));
        Assert.Equal(task.Id, Assert.Single(main.Columns[0].Tasks).Task.Id);
        Assert.False(column.IsAdding);
    }

    [AvaloniaFact]
    public async Task PlaceTask_MovesACardToAnotherColumnAndAmongItsCards()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        await main.SelectBoardAsync(Welcome(main));
        var (todo, doing) = (main.Columns[0], main.Columns[1]);
        var card = todo.Tasks[0];
        var first = doing.Tasks[0];

        // The card is placed before the first card of the second column, so it ends up first
        // there.
        await main.PlaceTaskAsync(card.Task.Id, doing.Column.Id, first.Task.Id);
        async Task<List<Guid>> Order(Guid columnId) =>
            [.. (await TasksAsync(c, main.SelectedBoard!.Scope)).Where(t => t.ColumnId == columnId).OrderBy(t => t.Position).Select(t => t.Id)];
        Assert.Equal([card.Task.Id, first.Task.Id], await Order(doing.Column.Id));
        // The view's card order in that column matches the server's position order.
        Assert.Equal(await Order(doing.Column.Id), main.Columns[1].Tasks.Select(t => t.Task.Id));

        // A null before-id places the card at the end of the target column.
        await main.PlaceTaskAsync(card.Task.Id, todo.Column.Id, null);
        Assert.Equal(card.Task.Id, (await Order(todo.Column.Id)).Last());
    }

    [AvaloniaFact]
    public async Task ColumnMenu_RenameLimitMoveKindAndColour_AreSavedOnTheServer()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        async Task<BoardColumn> Saved(Guid id) => (await ColumnsAsync(c, null)).Single(col => col.Id == id);
        var column = main.Columns[0];
        var id = column.Column.Id;

        // Preparing the menu comes first, so the rename and limit texts are set on a prepared
        // menu.
        column.PrepareMenuCommand.Execute(null);
        column.RenameText = "Ideias";
        await column.RenameCommand.ExecuteAsync(null);
        Assert.Equal("Ideias", (await Saved(id)).Name);

        column.LimitText = "1";
        await column.SetLimitCommand.ExecuteAsync(null);
        Assert.Equal(1, (await Saved(id)).MaxTasks);
        // With a limit of 1, two cards are still added; the column only reports that it is over
        // its limit.
        foreach (var title in new[] { "Um", "Dois" })
        {
            column.NewTitle = title;
            await column.AddCommand.ExecuteAsync(null);
        }
        Assert.True(main.Columns[0].IsOverLimit);
        await column.ClearLimitCommand.ExecuteAsync(null);
        Assert.Null((await Saved(id)).MaxTasks);
        Assert.False(main.Columns[0].IsOverLimit);

        // The column moves from index 0 to 1 on the server, and the view keeps the same column
        // object at its new index.
        await column.MoveRightCommand.ExecuteAsync(null);
        Assert.Equal(1, (await ColumnsAsync(c, null)).FindIndex(col => col.Id == id));
        Assert.Same(column, main.Columns[1]);
        await column.MoveLeftCommand.ExecuteAsync(null);
        Assert.Equal(0, (await ColumnsAsync(c, null)).FindIndex(col => col.Id == id));

        await column.SetKindCommand.ExecuteAsync(column.KindChoices.Single(k => k.Option.Kind == ColumnKind.Notes));
        // The third palette colour is saved as ColorPalette.Colors[2] and marked selected in the
        // choices.
        await column.SetColorCommand.ExecuteAsync(column.ColorChoices[2]);
        var saved = await Saved(id);
        Assert.Equal((ColumnKind.Notes, ColorPalette.Colors[2]), (saved.Kind, saved.Color));
        Assert.True(column.ColorChoices[2].IsSelected);
    }

    [Fact]
    public async Task ColumnMenu_ArchivesTheCompletedTasks_AndTheColumn()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        var welcome = Welcome(main);
        await main.SelectBoardAsync(welcome);
        var done = main.Columns.Single(col => col.Column.IsDone);
        var doing = main.Columns[1];
        var doingTasks = doing.Tasks.Select(t => t.Task.Id).ToList();

        // Archiving the done column's completed tasks empties it while the column stays.
        await done.ArchiveCompletedCommand.ExecuteAsync(null);
        // Archiving the second column removes it and its tasks from the active board, and it
        // becomes the board's only archived column.
        await doing.ArchiveColumnCommand.ExecuteAsync(null);

        var active = await TasksAsync(c, welcome.Scope);
        Assert.DoesNotContain(active, t => t.ColumnId == done.Column.Id || doingTasks.Contains(t.Id));
        Assert.DoesNotContain(await ColumnsAsync(c, welcome.BoardId), col => col.Id == doing.Column.Id);
        Assert.Equal(doing.Column.Id, Assert.Single(await c.Boards.GetArchivedColumnsAsync(welcome.BoardId)).Id);
        Assert.DoesNotContain(doing, main.Columns);
        Assert.Empty(done.Tasks);
    }

    [Fact]
    public async Task NewBoard_FromATemplateMadeInTheEditor()
    {
        await using var server = StandIn.Start();
        var pages = 0;
        // Runs the chain picker, new-board page, template editor, then the new-board page again.
        // The pages counter tells the first new-board page from the second, because the when
        // clause is checked only for NewBoardViewModel.
        async Task Sheets(SheetViewModel sheet)
        {
            switch (sheet)
            {
                case BoardPickerViewModel picker:
                    picker.CreateBoardCommand.Execute(null);
                    break;
                case NewBoardViewModel page when pages++ == 0:
                    // The page starts its load without the test asking, so the test waits for that
                    // run before filling the form.
                    await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)page.LoadCommand).ExecutionTask!;
                    page.BoardName = "Sprint 1";
                    page.CreateTemplateCommand.Execute(null);
                    break;
                case TemplateEditorViewModel editor:
                    editor.TemplateName = "Sprint";
                    editor.Columns[0].Name = "Ideias";
                    await editor.SaveCommand.ExecuteAsync(null);
                    break;
                case NewBoardViewModel page:
                    await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)page.LoadCommand).ExecutionTask!;
                    Assert.Equal(("Sprint", "Sprint 1"), (page.Selected!.Name, page.BoardName));
                    await page.CreateCommand.ExecuteAsync(null);
                    break;
            }
            // Each sheet is awaited until it closes before the callback returns, so the next sheet
            // the screen opens comes in order.
            await sheet.Closed;
        }
        var (main, c) = await SignedInAsync(server, Sheets);
        using var _ = c;

        await main.ChooseBoardCommand.ExecuteAsync(null);

        Assert.Equal("Sprint 1", main.SelectedBoard!.Name);
        // The new template kept the default columns except the first, which was renamed in the
        // editor.
        Assert.Equal(["Ideias", "Em andamento", "Aguardando", "Concluído"], (await ColumnsAsync(c, main.SelectedBoard.BoardId)).Select(col => col.Name));
        Assert.Equal(["Ideias", "Em andamento", "Aguardando", "Concluído"], main.Columns.Select(col => col.Column.Name));
        Assert.Equal(ViewMode.Kanban, main.ViewMode);

        var again = new NewBoardViewModel(c.Boards, c.Templates, new Yes());
        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)again.LoadCommand).ExecuteAsync(null);
        await again.DeleteTemplateCommand.ExecuteAsync(again.Templates.Single(t => t.Name == "Sprint"));
        Assert.Empty(await c.Templates.GetAllAsync());
        // After the only user template is deleted, the selection falls back to the first template
        // left.
        Assert.Same(again.Templates[0], again.Selected);
    }

    [Fact]
    public async Task AtTheBoardLimit_ThePickerSaysSo_AndCreatingIsRefusedWithTheServersMessage()
    {
        await using var server = StandIn.Start();
        BoardPickerViewModel? shown = null;
        // Every sheet is cancelled at once, and the last picker shown is kept for the asserts.
        var (main, c) = await SignedInAsync(server, sheet => { shown = sheet as BoardPickerViewModel; sheet.CancelCommand.Execute(null); return sheet.Closed; });
        using var _ = c;
        // With only the welcome board, no limit text is shown.
        Assert.Null(main.BoardLimitText);
        await c.Boards.CreateBoardAsync("Dois");
        await c.Boards.CreateBoardAsync("Três");

        // Reloading lets the screen see the two boards created through the connection.
        await main.LoadAsync();
        await main.ChooseBoardCommand.ExecuteAsync(null);
        Assert.Equal(PlanService.BoardLimitMessage(3), shown!.BoardLimitText);
        // At the limit, the picker shows the limit message for 3 and disables creating a board.
        Assert.False(shown.CreateBoardCommand.CanExecute(null));

        var page = new NewBoardViewModel(c.Boards, c.Templates, new Yes()) { BoardName = "Quatro" };
        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)page.LoadCommand).ExecuteAsync(null);
        // The server refuses a fourth board, and the page shows its message without a created id.
        await page.CreateCommand.ExecuteAsync(null);
        Assert.Equal(PlanService.BoardLimitMessage(3), page.ErrorMessage);
        Assert.Null(page.CreatedBoardId);
    }

    [Fact]
    public async Task ATaskNotification_OnABoardSharedAfterSignIn_ChoosesTheBoardAndOpensTheTask()
    {
        await using var server = StandIn.Start();
        // The callback opens the first notification that points to a task.
        var (main, c) = await SignedInAsync(server, async sheet =>
        {
            if (sheet is NotificationsViewModel list)
                await list.OpenCommand.ExecuteAsync(list.Items.First(i => i.Notification.TaskId is not null));
            await sheet.Closed;
        });
        using var _ = c;
        await AppTestPlatform.RegisterAsync(server, "bruno@example.com");
        using var bruno = ServerConnection.Create(server.Address);
        await bruno.Session.SignInAsync("bruno@example.com", "segredo123");
        var board = (await bruno.BoardQueries.GetBoardsAsync())[0];
        var task = (await TasksAsync(bruno, TaskScope.Board(board.Id)))[0];
        var ana = (await c.Account.GetMeAsync()).Id;
        // A second account shares its board and then one of its tasks with the first account,
        // which produces the notifications opened below.
        await bruno.People.ShareBoardAsync(board.Id, ana, SharePermission.Edit);
        await bruno.People.ShareTaskAsync(task.Id, ana, SharePermission.Edit);

        await main.OpenNotificationsCommand.ExecuteAsync(null);

        Assert.Equal(board.Id, main.SelectedBoard!.BoardId);
        // Opening the notification switches to the shared board and opens that task.
        Assert.Equal(task.Id, main.CurrentTask!.Task.Id);
    }

    [AvaloniaFact]
    public async Task MainView_RendersTheBoardsColumnsAndCards()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        await main.SelectBoardAsync(Welcome(main));

        var warnings = new Warnings();
        var previous = Logger.Sink;
        // Log output is captured only while the window is shown and laid out, then restored.
        Logger.Sink = warnings;
        var window = new Window { Width = 1400, Height = 900, Content = new MainView { DataContext = main } };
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
        Assert.All(main.Columns, col => Assert.Contains(col.Column.Name, texts));
        Assert.Contains(main.Columns[0].Tasks[0].Title, texts);
        var cards = window.GetVisualDescendants().OfType<Border>().Where(b => b.Classes.Contains("card")).ToList();
        // One card border is rendered for every task, each bound to a TaskCardViewModel.
        Assert.Equal(main.Tasks.Count, cards.Count);
        Assert.All(cards, card => Assert.IsType<TaskCardViewModel>(card.DataContext));
        Assert.Empty(warnings.Messages);
    }
}
