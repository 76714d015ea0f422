/*
 * Drives the main screen's multi-select and bulk commands against a StandIn server started for
 * each test, then reads the tasks back through the connection's own queries to check what was
 * stored. Each test signs in and opens the welcome board with OnWelcomeBoardAsync, picks cards
 * from the first column with SelectTodo, and runs a bulk command, either directly or through a
 * BulkChoice via Run. ServerTasksAsync then narrows the server's list to the selected ids.
 * Confirmations and alerts go through the Dialogs double, which scripts yes/no answers and keeps
 * every alert for inspection. The last test renders MainView headless to check that a touch hold
 * plus a right click select two cards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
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

/// <summary>Multi-select and the bulk actions of the main screen, read back from the stand-in.</summary>
[Collection(nameof(AppTestPlatform))]
public class BulkTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one. The Collection
    /// attribute keeps these tests from running in parallel with the other classes in the same
    /// collection.
    /// </summary>
    public BulkTests() => AppTestPlatform.Reset();

    /// <summary>Answers the confirmations in turn (yes once the answers run out) and keeps the alerts.</summary>
    private sealed class Dialogs(params bool[] answers) : IDialogService
    {
        /// <summary>
        /// The answers are queued in the order given, and each ConfirmAsync call takes the next
        /// one.
        /// </summary>
        private readonly Queue<bool> _answers = new(answers);
        /// <summary>
        /// Counts every confirmation, including those answered by the default yes, so a test can
        /// tell how many prompts an action raised.
        /// </summary>
        public int Asked { get; private set; }
        public List<(string Message, string? Detail)> Alerts { get; } = [];
        public Task<bool> ConfirmAsync(string message, string confirmText, bool destructive = false, string? title = null)
        {
            Asked++;
            // The empty check short-circuits, so nothing is dequeued once the queue is empty. For
            // example, Dialogs(false, true, false) answers false, true and false on the first
            // three calls and true on every call after that.
            return Task.FromResult(_answers.Count == 0 || _answers.Dequeue());
        }
        /// <summary>
        /// Alerts are only recorded here, which lets tests assert on the exact message and detail.
        /// </summary>
        public Task AlertAsync(string message, string? detail = null) { Alerts.Add((message, detail)); return Task.CompletedTask; }
        /// <summary>
        /// Always picks the first option, or index 0, of any choice.
        /// </summary>
        public Task<int?> ChooseAsync(string title, string message, IReadOnlyList<string> options, string confirmText) => Task.FromResult<int?>(0);
    }

    /// <summary>
    /// Read from the local clock each time, and passed as the reference day to every task query.
    /// </summary>
    private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>A new account on the stand-in, signed in, its main screen on the welcome board.</summary>
    private static async Task<(MainViewModel Main, ServerConnection Server)> OnWelcomeBoardAsync(StandIn server, Dialogs? dialogs = null)
    {
        // Without a Dialogs argument, a fresh Dialogs with no answers is used, so every
        // confirmation is answered yes.
        var (main, connection) = await AppTestPlatform.SignedInMainAsync(server, dialogs ?? new Dialogs());
        // On a new account exactly one board entry has a BoardId, which is the welcome board;
        // Single fails the test if that ever changes.
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId is not null));
        return (main, connection);
    }

    /// <summary>Enters selection (when not in it) and taps the first <paramref name="count"/> cards of "A fazer".</summary>
    private static List<Guid> SelectTodo(MainViewModel main, int count = 2)
    {
        // Guarded so that a later call, as in the archive test, doesn't run the selection toggle a
        // second time while already selecting.
        if (!main.IsSelecting) main.ToggleSelectingCommand.Execute(null);
        // Snapshots the first column's leading cards before tapping them, so the selection can't
        // alter the list being walked.
        var cards = main.Columns[0].Tasks.Take(count).ToList();
        foreach (var card in cards) main.SelectTaskCommand.Execute(card);
        // This passes only if nothing was selected beforehand, so a second call also proves that
        // the earlier action emptied the selection.
        Assert.Equal(count, main.SelectedCount);
        // Returns task ids, which survive view reloads, rather than card view models.
        return cards.Select(c => c.Task.Id).ToList();
    }

    /// <summary>
    /// Tasks outside the given filter drop out. An empty result therefore means none of the ids
    /// remain under that filter, for example after an archive or a delete.
    /// </summary>
    private static async Task<List<TaskItem>> ServerTasksAsync(ServerConnection c, MainViewModel main, IEnumerable<Guid> ids, TaskListFilter filter = TaskListFilter.Active) =>
        (await c.TaskQueries.GetTasksAsync(main.SelectedBoard!.Scope, filter, Today)).Where(t => ids.Contains(t.Id)).ToList();

    /// <summary>
    /// A choice exposes its command without the async type, so the cast lets the test await
    /// ExecuteAsync instead of firing Execute and moving on; the cast throws if the command isn't
    /// async.
    /// </summary>
    private static Task Run(BulkChoice choice) => ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)choice.Command).ExecuteAsync(choice.Parameter);

    [Fact]
    public async Task CompleteAndReopen()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        // Declared after the server, so the connection is disposed before the server when the test
        // ends.
        using var _ = c;
        var ids = SelectTodo(main);

        await main.BulkCompleteCommand.ExecuteAsync(null);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.NotNull(t.CompletedAt));
        // Completing keeps both cards selected, which is why the reopen step can run on the same
        // selection.
        Assert.Equal(2, main.SelectedCount);

        await main.BulkReopenCommand.ExecuteAsync(null);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Null(t.CompletedAt));
    }

    [Fact]
    public async Task MoveAndDuplicate_IntoAColumn()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var ids = SelectTodo(main);
        var (doing, done) = (main.Columns[1].Column, main.Columns[2].Column);

        // There is one move choice per column, matched by reference to the column object.
        await Run(main.BulkMoveChoices.Single(choice => choice.Parameter == doing));
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Equal(doing.Id, t.ColumnId));

        // The titles are read after the move, so the duplicate check below compares against the
        // moved tasks.
        var titles = (await ServerTasksAsync(c, main, ids)).Select(t => t.Title).ToList();
        await Run(main.BulkDuplicateChoices.Single(choice => choice.Parameter == done));
        var all = await c.TaskQueries.GetTasksAsync(main.SelectedBoard!.Scope, TaskListFilter.Active, Today);
        // For each title, exactly one new task with a different id must exist in the done column;
        // the originals stay where they were.
        Assert.All(titles, title => Assert.Single(all, t => t.Title == title && t.ColumnId == done.Id && !ids.Contains(t.Id)));
        // The view's task count matches the server's active count, so the copies were loaded into
        // the screen.
        Assert.Equal(all.Count, main.Tasks.Count);
    }

    [Fact]
    public async Task Priority_AndAddingAndRemovingALabel()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var ids = SelectTodo(main);
        // Both labels are seeded on the welcome board; Single fails if either name is missing or
        // duplicated.
        var (tip, tryIt) = (main.BulkLabels.Single(l => l.Name == "Dica"), main.BulkLabels.Single(l => l.Name == "Experimente"));

        // The priority command takes the enum value directly rather than a BulkChoice.
        await main.BulkPriorityCommand.ExecuteAsync(TaskPriority.High);
        await Run(main.BulkAddLabelChoices.Single(choice => choice.Parameter == tryIt));
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Equal(TaskPriority.High, t.Priority));
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Contains(tryIt.Id, t.LabelIds));

        await Run(main.BulkRemoveLabelChoices.Single(choice => choice.Parameter == tip));
        // After "Dica" is removed, only the added label remains, so the selected cards carried no
        // labels other than these two.
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Equal([tryIt.Id], t.LabelIds));
    }

    [Fact]
    public async Task DueDate_SetSnoozedAndCleared()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var ids = SelectTodo(main);
        // Returns the due dates of the selected tasks in the order the server lists them.
        async Task<DateOnly?[]> Due() => [.. (await ServerTasksAsync(c, main, ids)).Select(t => t.DueDate)];

        // The 23:30 time part is dropped and only the date 2031-05-20 is stored on both tasks.
        await main.BulkSetDueCommand.ExecuteAsync(new DateTime(2031, 5, 20, 23, 30, 0));
        Assert.Equal([new DateOnly(2031, 5, 20), new DateOnly(2031, 5, 20)], await Due());

        await main.BulkSnoozeCommand.ExecuteAsync(SnoozeOption.NextMonday);
        // The expected date comes from the same Snooze.Date rule with the same Today, so the test
        // follows whatever that rule yields.
        var monday = Snooze.Date(SnoozeOption.NextMonday, Today);
        Assert.Equal([monday, monday], await Due());

        await main.BulkClearDueCommand.ExecuteAsync(null);
        Assert.Equal([null, null], await Due());
    }

    [Fact]
    public async Task Assign_APersonThenNobody()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var ids = SelectTodo(main);
        // The signed-in account's id, expected as the assignee after choosing the second person.
        var me = (await c.Account.GetMeAsync()).Id;

        // The people choices are filled only by this command. Index 0 clears the assignee and
        // index 1 is the signed-in account, the only person on a new account.
        await main.PrepareBulkPeopleCommand.ExecuteAsync(null);
        Assert.Equal(["Ninguém", "Ana"], main.BulkPeopleChoices.Select(p => p.Name));
        await Run(main.BulkPeopleChoices[1]);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Equal(me, t.AssignedToUserId));

        await Run(main.BulkPeopleChoices[0]);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Null(t.AssignedToUserId));
    }

    [Fact]
    public async Task SubtasksOfACard_AndBlockedByACard()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var ids = SelectTodo(main);
        // Parent candidates leave out the selected cards, so a selected task can't become its own
        // parent.
        Assert.DoesNotContain(main.BulkParentCandidates, choice => ids.Contains(((TaskCardViewModel)choice.Parameter).Task.Id));

        // Setting the query narrows the candidates to exactly one card matching this text.
        main.BulkTargetQuery = "linha do tempo";
        var parent = (TaskCardViewModel)Assert.Single(main.BulkParentCandidates).Parameter;
        await Run(main.BulkParentCandidates[0]);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Equal(parent.Task.Id, t.ParentTaskId));
        // Applying a parent clears the query, so the blocker list below is no longer filtered.
        Assert.Equal("", main.BulkTargetQuery);

        // A card other than the new parent is chosen so that the blocking is checked on its own.
        var blocker = main.BulkBlockerCandidates.First(choice => choice.Parameter != parent);
        await Run(blocker);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.Contains(((TaskCardViewModel)blocker.Parameter).Task.Id, t.BlockedByIds));
    }

    [Fact]
    public async Task CustomFieldValues_ANumberInTheLanguagesFormatIsKeptInvariant_AndTextIsRefused()
    {
        // With the language set to "pt", a comma is read as the decimal separator when parsing
        // "3,5".
        L.Current = "pt";
        await using var server = StandIn.Start();
        var dialogs = new Dialogs();
        var (main, c) = await OnWelcomeBoardAsync(server, dialogs);
        using var _ = c;
        var scope = main.SelectedBoard!.Scope;
        // Saves the board with its current columns, labels and fields plus a new Number field, so
        // the new field is the only change.
        await c.Boards.SaveAsync(scope.BoardId, new BoardSettings(main.SelectedBoard.Name, await c.BoardQueries.GetColumnsAsync(scope),
            await c.BoardQueries.GetLabelsAsync(scope), [.. await c.BoardQueries.GetFieldsAsync(scope), new BoardField { Name = "Horas", Type = FieldType.Number }]));
        // Reloading and reselecting the board makes the main screen pick up the new field before
        // the editors are prepared.
        await main.LoadAsync();
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId == scope.BoardId));
        var ids = SelectTodo(main);

        await main.PrepareBulkFieldsCommand.ExecuteAsync(null);
        // The welcome board already has exactly one Select field, whose option "Grande" is chosen
        // below.
        var effort = main.BulkFieldEditors.Single(e => e.Field.Type == FieldType.Select);
        var hours = main.BulkFieldEditors.Single(e => e.Field.Name == "Horas");
        var large = effort.Field.Options.Single(o => o.Name == "Grande");
        // A select value is stored as the chosen option's id in text form.
        effort.Value = large.Id.ToString();
        hours.Value = "abc";
        await main.ApplyBulkFieldsCommand.ExecuteAsync(null);
        Assert.Equal("Horas precisa ser um número.", Assert.Single(dialogs.Alerts).Message);
        Assert.All(await ServerTasksAsync(c, main, ids), t => Assert.False(t.FieldValues.ContainsKey(hours.Field.Id)));

        // "3,5" is valid in the "pt" format and is expected back on the server as the invariant
        // "3.5".
        hours.Value = "3,5";
        await main.ApplyBulkFieldsCommand.ExecuteAsync(null);

        Assert.All(await ServerTasksAsync(c, main, ids), t =>
        {
            Assert.Equal(large.Id.ToString(), t.FieldValues[effort.Field.Id]);
            Assert.Equal("3.5", t.FieldValues[hours.Field.Id]);
        });
    }

    [Fact]
    public async Task ArchiveAfterConfirming_AndDeleteAfterTwoConfirmations()
    {
        await using var server = StandIn.Start();
        var dialogs = new Dialogs();
        var (main, c) = await OnWelcomeBoardAsync(server, dialogs);
        using var _ = c;
        var archived = SelectTodo(main);

        await main.BulkArchiveCommand.ExecuteAsync(null);
        // Archiving asks for one confirmation.
        Assert.Equal(1, dialogs.Asked);
        Assert.Empty(await ServerTasksAsync(c, main, archived));
        // Both tasks are gone from the active list and both are found under the archived filter.
        Assert.Equal(2, (await ServerTasksAsync(c, main, archived, TaskListFilter.Archived)).Count);
        Assert.DoesNotContain(main.Tasks, card => archived.Contains(card.Task.Id));

        // The archived cards have left the first column, so this selects the next two cards.
        var deleted = SelectTodo(main);
        await main.BulkDeleteCommand.ExecuteAsync(null);
        // Deleting raises two more confirmations, bringing the total to 3.
        Assert.Equal(3, dialogs.Asked);
        Assert.Empty(await ServerTasksAsync(c, main, deleted));
        Assert.Empty(await ServerTasksAsync(c, main, deleted, TaskListFilter.Archived));
        // Once the cards are deleted, selection mode is off.
        Assert.False(main.IsSelecting);
    }

    [Fact]
    public async Task RefusingAConfirmation_ChangesNothing()
    {
        await using var server = StandIn.Start();
        // The archive is refused by the first answer. The delete passes its first confirmation and
        // is refused by the second, which makes 3 prompts in all.
        var dialogs = new Dialogs(false, true, false);
        var (main, c) = await OnWelcomeBoardAsync(server, dialogs);
        using var _ = c;
        var ids = SelectTodo(main);

        await main.BulkArchiveCommand.ExecuteAsync(null);
        await main.BulkDeleteCommand.ExecuteAsync(null);

        Assert.Equal(3, dialogs.Asked);
        Assert.Equal(2, (await ServerTasksAsync(c, main, ids)).Count);
        Assert.Equal(2, main.Tasks.Count(card => ids.Contains(card.Task.Id)));
        // A refusal changes nothing on the server or in the view and keeps the selection.
        Assert.Equal(2, main.SelectedCount);
    }

    [Fact]
    public async Task APartialFailure_IsReportedWithTheTasksThatStayed()
    {
        await using var server = StandIn.Start();
        var dialogs = new Dialogs();
        var (main, c) = await OnWelcomeBoardAsync(server, dialogs);
        using var _ = c;
        var ids = SelectTodo(main);
        // Deleting the second task behind the view's back makes one of the two bulk changes fail.
        await c.Tasks.DeleteAsync(ids[1]);

        await main.BulkCompleteCommand.ExecuteAsync(null);

        // Only the surviving task is listed, and it is completed. The single alert then gives the
        // count and the server's message for the task that failed.
        Assert.NotNull(Assert.Single(await ServerTasksAsync(c, main, ids)).CompletedAt);
        var (message, detail) = Assert.Single(dialogs.Alerts);
        Assert.Equal("1 de 2 tarefas mudaram. As outras ficaram como estavam:", message);
        Assert.Equal("• Tarefa não encontrada.", detail);
    }

    [Fact]
    public async Task PullToRefresh_ReloadsTheBoard()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var column = main.Columns[1].Column;
        // Created through the connection rather than the view model, so only a reload can bring it
        // onto the screen.
        await c.Tasks.CreateAsync(new NewTask("De outro lugar", column.BoardId, column.Id, null, null, []));

        await main.PullRefreshAsync();

        Assert.Contains(main.Columns[1].Tasks, card => card.Task.Title == "De outro lugar");
    }

    [AvaloniaFact]
    public async Task HoldingOneCardAndRightClickingAnother_SelectsBoth()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var warnings = new Warnings();
        var previous = Logger.Sink;
        // Log output is sent to a Warnings collector for the duration of the render and restored
        // in finally, even if an assert fails.
        Logger.Sink = warnings;
        try
        {
            var window = new Window { Width = 1400, Height = 900, Content = new MainView { DataContext = main } };
            window.Show();
            // Runs pending dispatcher work so that layout and bindings finish before the visual
            // tree is searched.
            Dispatcher.UIThread.RunJobs();
            // Cards are found by their "card" style class, in visual-tree order.
            var cards = window.GetVisualDescendants().OfType<Border>().Where(b => b.Classes.Contains("card")).ToList();

            // A touch hold, as the gesture recognizer raises it (its constructor is not public).
            var hold = (HoldingRoutedEventArgs)Activator.CreateInstance(typeof(HoldingRoutedEventArgs),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                [HoldingState.Started, new Point(), PointerType.Touch, null], null)!;
            // A hold on the first card enters selection. The context request on the second card
            // then adds it, giving two selected cards.
            cards[0].RaiseEvent(hold);
            cards[1].RaiseEvent(new ContextRequestedEventArgs());
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(2, main.SelectedCount);
            Assert.True(main.IsSelecting);
            // Each of the two selected cards carries the "selected" style class.
            Assert.All(cards.Take(2), card => Assert.Contains("selected", card.Classes));
        }
        finally
        {
            Logger.Sink = previous;
        }
        // Checked after the sink is restored: no message was logged while the view was shown.
        Assert.Empty(warnings.Messages);
    }
}
