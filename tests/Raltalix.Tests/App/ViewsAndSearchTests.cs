/*
 * Checks the main screen's list, calendar, timeline and dashboard views, plus its search and
 * filters, on a new account's welcome board served by a StandIn server. OnWelcomeBoardAsync signs
 * in through AppTestPlatform and selects the one board with an id. Most checks compare the view
 * models with figures read from the server over the same connection. Until only waits on a timer,
 * because search and drag-and-drop apply their effects later rather than within the call that
 * triggers them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix.Tests.App;

/// <summary>The main screen's list, calendar, timeline and dashboard, and its search and filters, on the welcome board.</summary>
[Collection(nameof(AppTestPlatform))]
public class ViewsAndSearchTests
{
    /// <summary>
    /// Runs before each test, clearing AppTestPlatform state left by other tests in the collection.
    /// </summary>
    public ViewsAndSearchTests() => AppTestPlatform.Reset();

    /// <summary>
    /// The local date, worked out again on each access.
    /// </summary>
    private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>A new account on the stand-in, signed in, showing its welcome board.</summary>
    private static async Task<(MainViewModel Main, ServerConnection Server)> OnWelcomeBoardAsync(StandIn server)
    {
        var (main, connection) = await AppTestPlatform.SignedInMainAsync(server);
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId is not null));
        return (main, connection);
    }

    /// <summary>Lets the UI thread run (timers, posted work) until <paramref name="done"/>.</summary>
    private static async Task Until(Func<bool> done)
    {
        // Polls every 50 ms for up to 100 tries, about five seconds, and runs no UI-thread jobs
        // itself.
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(50);
        Assert.True(done());
    }

    [Fact]
    public async Task List_ShowsTheBoardColumnForAllBoards_SortsAndReverses_AndAddsAndRemovesAFieldColumn()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        // A single board's list hides the board column, while the all-boards list shows it.
        Assert.False(main.ShowListBoardColumn);
        // Creates a high-priority task with no board id in that scope's first column, so the
        // all-boards list spans the welcome board and Meu Quadro.
        await c.Tasks.CreateAsync(new NewTask("Pagar aluguel", null, (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null)))[0].Id, null, TaskPriority.High, []));
        // The plain all-boards entry is the one that is neither My Day nor the shared-tasks view.
        await main.SelectBoardAsync(main.Boards.Single(b => b.IsAllBoards && !b.IsMyDay && !b.IsSharedTasks));
        Assert.True(main.ShowListBoardColumn);
        Assert.Equal(["Comece por aqui", "Meu Quadro"], main.ListTasks.Select(t => t.BoardName).Distinct().Order());

        // Due sorts ascending with undated tasks last; selecting it again reverses only the dated
        // tasks, keeps the undated ones at the end, and shows a down arrow in the header.
        main.SelectSortCommand.Execute(ListSortKey.Due);
        var dues = main.ListTasks.Select(t => t.Task.DueDate).ToList();
        Assert.Equal(dues.Where(d => d is not null).Order().Concat(dues.Where(d => d is null)), dues);
        main.SelectSortCommand.Execute(ListSortKey.Due);
        Assert.Equal(dues.Where(d => d is not null).OrderDescending().Concat(dues.Where(d => d is null)), main.ListTasks.Select(t => t.Task.DueDate));
        Assert.Equal("Prazo ↓", main.ListSort.DueHeader);

        // Ticking Esforço adds one extra header, and each row's extra cell repeats that field's
        // text, or is empty when the row has no such field.
        main.PrepareListColumnsCommand.Execute(null);
        var effort = main.ListColumnChoices.Single(choice => choice.Header == "Esforço");
        effort.IsSelected = true;
        var header = Assert.Single(main.ListExtraHeaders);
        Assert.All(main.ListTasks, row => Assert.Equal(
            row.Fields.SingleOrDefault(f => f.Caption == "Esforço")?.Text ?? "", Assert.Single(row.ExtraCells).Text));
        // Sorting by the extra column orders the non-empty cells by current culture, ignoring
        // case.
        main.SortByExtraCommand.Execute(header);
        var efforts = main.ListTasks.Select(t => t.ExtraCells[0].Text).Where(t => t.Length > 0).ToList();
        Assert.Equal(efforts.Order(StringComparer.CurrentCultureIgnoreCase), efforts);

        // Unticking the column removes its header and cells, and the sort that used it falls back
        // to None.
        main.PrepareListColumnsCommand.Execute(null);
        main.ListColumnChoices.Single(choice => choice.Header == "Esforço").IsSelected = false;
        Assert.Empty(main.ListExtraHeaders);
        Assert.All(main.ListTasks, row => Assert.Empty(row.ExtraCells));
        Assert.Equal(ListSortKey.None, main.ListSort.Key);
    }

    [AvaloniaFact]
    public async Task Calendar_PutsTasksOnTheirDueDays_MovesByMonth_AndACardDroppedOnADayTakesItsDate()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var calendar = main.Calendar;
        // The calendar opens on the first day of the current month.
        Assert.Equal(new DateOnly(Today.Year, Today.Month, 1), calendar.Month);
        // Each day holds only tasks due on that date, every task due within the shown range
        // appears once, and undated tasks are counted separately.
        Assert.All(calendar.Days, day => Assert.All(day.Tasks, t => Assert.Equal(day.Date, t.Task.DueDate)));
        Assert.Equal(main.Tasks.Count(t => t.Task.DueDate >= calendar.Days[0].Date && t.Task.DueDate <= calendar.Days[^1].Date),
            calendar.Days.Sum(d => d.Tasks.Count));
        Assert.Equal(main.Tasks.Count(t => t.Task.DueDate is null), calendar.WithoutDueCount);

        calendar.NextMonthCommand.Execute(null);
        Assert.Equal(new DateOnly(Today.Year, Today.Month, 1).AddMonths(1), calendar.Month);
        // Back on today's month, selecting the first day that has tasks shows exactly that day's
        // tasks.
        calendar.GoToTodayCommand.Execute(null);
        var busy = calendar.Days.First(d => d.HasTasks);
        calendar.SelectDayCommand.Execute(busy);
        Assert.Equal(busy.Tasks.ToHashSet(), calendar.SelectedDayTasks.ToHashSet());

        // Dragging a card from its day onto the day before today, in the view.
        main.ViewMode = ViewMode.Calendar;
        // The real MainView in a headless window is needed so the mouse can hit the calendar
        // borders, and RunJobs lets layout finish before positions are read.
        var window = new Window { Width = 1500, Height = 1000, Content = new MainView { DataContext = main } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var card = busy.Tasks[0];
        var target = Today.AddDays(-1);
        // Center converts a control's middle point into window coordinates for the headless mouse
        // events.
        Point Center(Control control) => control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        var from = Center(window.GetVisualDescendants().OfType<Border>().First(b => b.Classes.Contains("calendar-task") && b.DataContext == card));
        var to = Center(window.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("calendar-day") && b.DataContext is CalendarDayViewModel { Date: var date } && date == target));
        window.MouseDown(from, MouseButton.Left);
        // A first move of 20 pixels starts the drag before the pointer travels to the target day.
        window.MouseMove(new Point(from.X, from.Y + 20));
        window.MouseMove(to);
        window.MouseUp(to, MouseButton.Left);

        // The drop is applied asynchronously, so Until waits for the card to appear on the target
        // day before the server's due date is checked.
        await Until(() => calendar.Days.Single(d => d.Date == target).Tasks.Any(t => t.Task.Id == card.Task.Id));
        Assert.Equal(target, (await c.TaskQueries.GetTasksAsync(main.SelectedBoard!.Scope, TaskListFilter.Active, Today)).Single(t => t.Id == card.Task.Id).DueDate);
    }

    [Fact]
    public async Task Timeline_RowsByStartAndDue_AndTheScaleSetsTheDayWidth()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var timeline = main.Timeline;
        // Rows are the tasks that have a start or a due date; a missing end is filled from the
        // other, so a task with only one date spans that single day.
        var dated = main.Tasks.Where(t => t.Task.StartDate is not null || t.Task.DueDate is not null).ToList();
        Assert.Equal(dated.Select(t => t.Task.Id).Order(), timeline.Rows.Select(r => r.Id).Order());
        Assert.All(timeline.Rows, r => Assert.Equal((r.Card.Task.StartDate ?? r.Card.Task.DueDate, r.Card.Task.DueDate ?? r.Card.Task.StartDate), (r.Start, r.End)));
        Assert.Equal(main.Tasks.Count > dated.Count, timeline.HasWithoutDates);
        // The days scale uses a day width of 36, weeks 14 and months 5, and changing the scale
        // keeps the same rows.
        Assert.Equal((36d, true), (timeline.DayWidth, timeline.IsDays));

        timeline.SetScaleCommand.Execute(TimelineScale.Weeks);
        Assert.Equal((14d, true, dated.Count), (timeline.DayWidth, timeline.IsWeeks, timeline.Rows.Count));
        timeline.SetScaleCommand.Execute(TimelineScale.Months);
        Assert.Equal((5d, true), (timeline.DayWidth, timeline.IsMonths));
        // In the months scale the range ends 60 days after the latest row's last day.
        Assert.Equal(timeline.Rows.Max(r => r.Last).AddDays(60), timeline.To);
        Assert.Equal(main.Tasks.Count > dated.Count, timeline.HasWithoutDates);
    }

    [AvaloniaFact]
    public async Task Dashboard_ShowsTheBoardsFigures_WithAndWithoutArchived_AndForAllBoardsAndMyDay()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var welcome = main.SelectedBoard!;
        // Archives the done column's completed tasks, so they count only while archived tasks are
        // included.
        await c.Tasks.ArchiveCompletedAsync(main.Columns.Single(col => col.Column.IsDone).Column.Id);

        // Reselecting the board with the dashboard mode on reloads its figures.
        main.ViewMode = ViewMode.Dashboard;
        await main.SelectBoardAsync(welcome);
        var stats = await c.Stats.GetAsync(welcome.Scope, Today);
        var dashboard = main.Dashboard;
        // With archived tasks included, the welcome board shows one completed task grouped by
        // column, and the open and due-soon counts match the server's stats as text.
        Assert.Equal((stats.Open.ToString(), stats.DueSoon.ToString(), "1", "Por coluna"),
            (dashboard.Open, dashboard.DueSoon, dashboard.Completed, dashboard.GroupTitle));
        Assert.Equal(stats.ByGroup.Select(b => b.Name), dashboard.Groups.Select(g => g.Name));

        // Excluding archived tasks and reloading drops the completed count to 0 and leaves the
        // open count unchanged.
        dashboard.IncludeArchived = false;
        await main.SelectBoardAsync(welcome);
        Assert.Equal((stats.Open.ToString(), "0"), (dashboard.Open, dashboard.Completed));

        // The all-boards view groups open tasks by board, and only the welcome board has any.
        await main.SelectBoardAsync(main.Boards.Single(b => b.IsAllBoards && !b.IsMyDay && !b.IsSharedTasks));
        Assert.Equal(("Abertas por quadro", "Comece por aqui"), (dashboard.GroupTitle, Assert.Single(dashboard.Groups).Name));

        // My Day counts only the tasks it lists, fewer than the welcome board's open total.
        await main.SelectBoardAsync(main.Boards.Single(b => b.IsMyDay));
        Assert.Equal(main.Tasks.Count.ToString(), dashboard.Open);
        Assert.True(main.Tasks.Count < stats.Open);
    }

    [AvaloniaFact]
    public async Task Search_FiltersTheCardsByTextAndComments_AClearShowsAll_AndNoHitShowsNone()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var all = main.Tasks.Count;

        // The query takes effect after a delay, so Until waits for the card count to drop.
        main.Search.Query = "CELULAR";
        await Until(() => main.Tasks.Count < all);
        Assert.Equal(main.Tasks.Count, main.ListTasks.Count);
        // Matching ignores case: the upper-case query finds cards whose search text holds the
        // lower-case word.
        Assert.All(main.Tasks, t => Assert.Contains("celular", t.SearchText));
        // The list rows and the column cards stay in step with the filtered tasks.
        Assert.Equal(main.Tasks.Count, main.Columns.Sum(col => col.Tasks.Count));

        var other = (await c.TaskQueries.GetTasksAsync(main.SelectedBoard!.Scope, TaskListFilter.Active, Today)).First(t => !t.Title.Contains("celular"));
        await c.Comments.AddAsync(other.Id, "O orçamento do trimestre");
        // Matching also ignores accents and reaches comment text: orcamento finds only the task
        // whose new comment contains orçamento.
        main.Search.Query = "orcamento";
        await Until(() => main.Tasks.Count == 1);
        Assert.Equal(other.Id, main.Tasks[0].Task.Id);

        // A query with no hits empties every view without setting Error.
        main.Search.Query = "xyzzy";
        await Until(() => main.Tasks.Count == 0);
        Assert.Null(main.Error);
        Assert.Empty(main.ListTasks);
        Assert.All(main.Columns, col => Assert.Empty(col.Tasks));

        // Clearing the query restores all cards at once, with no wait needed.
        main.Search.ClearQueryCommand.Execute(null);
        Assert.Equal(all, main.Tasks.Count);
    }

    [Fact]
    public async Task Filters_ByEachKind_AndAcrossKinds_ARemovedChipAndClearAll()
    {
        await using var server = StandIn.Start();
        var (main, c) = await OnWelcomeBoardAsync(server);
        using var _ = c;
        var search = main.Search;
        var all = main.Tasks.Count;
        // Sets up data for each filter kind: the second task is shared with and assigned to a
        // second account, the fourth is made overdue by a due date two days back, and reselecting
        // the board reloads the cards.
        await AppTestPlatform.RegisterAsync(server, "bia@example.com");
        var bia = (await c.People.FindByEmailAsync("bia@example.com"))!.UserId;
        var shared = main.Tasks[1].Task.Id;
        await c.People.ShareTaskAsync(shared, bia, SharePermission.Edit);
        await c.Tasks.AssignAsync(shared, bia);
        await c.Tasks.UpdateAsync(main.Tasks[3].Task.Id, Changes(main.Tasks[3].Task, Today.AddDays(-2)));
        await main.SelectBoardAsync(main.SelectedBoard!);

        // Selects one option, checks that the remaining cards are not empty, all pass the
        // predicate and agree with the columns, then deselects it and expects the full count back.
        void Shows(FilterOption option, Func<TaskCardViewModel, bool> passes)
        {
            option.IsSelected = true;
            Assert.NotEmpty(main.Tasks);
            Assert.Equal(main.Columns.SelectMany(col => col.Tasks).Count(), main.Tasks.Count);
            Assert.Equal(main.Tasks.Count, main.Tasks.Count(passes));
            option.IsSelected = false;
            Assert.Equal(all, main.Tasks.Count);
        }
        Shows(search.Labels.Single(o => o.Name == "Dica"), t => t.Labels.Any(l => l.Name == "Dica"));
        Shows(search.People.Single(o => o.Key == bia.ToString()), t => t.Task.Id == shared);
        Shows(search.Priorities.Single(o => o.Key == nameof(TaskPriority.High)), t => t.Task.Priority == TaskPriority.High);
        Shows(search.FieldOptions.Single(o => o.Name == "Esforço: Médio"), t => t.Fields.Any(f => f.Text == "Médio"));
        Shows(search.Columns.Single(o => o.Name == "Concluído"), t => t.Column!.IsDone);
        Shows(search.Due.Single(o => o.Key == nameof(DueFilter.Overdue)), t => t.IsOverdue);
        Shows(search.Due.Single(o => o.Key == nameof(DueFilter.Today)), t => t.Task.DueDate == Today);
        Shows(search.Due.Single(o => o.Key == nameof(DueFilter.Next7Days)), t => t.Task.DueDate >= Today && t.Task.DueDate <= Today.AddDays(7));
        Shows(search.Due.Single(o => o.Key == nameof(DueFilter.NoDate)), t => t.Task.DueDate is null);
        Shows(search.Status.Single(o => o.Key == "done"), t => t.IsDone);
        Shows(search.Assignees.Single(o => o.Key == bia.ToString()), t => t.Task.Id == shared);
        // The none option keeps every task except the one that was assigned.
        Shows(search.Assignees.Single(o => o.Key == "none"), t => t.Task.Id != shared);

        var dica = search.Labels.Single(o => o.Name == "Dica");
        var high = search.Priorities.Single(o => o.Key == nameof(TaskPriority.High));
        // Options from different groups combine with AND, so every remaining card is both high
        // priority and labelled Dica.
        dica.IsSelected = high.IsSelected = true;
        Assert.All(main.Tasks, t => Assert.True(t.Task.Priority == TaskPriority.High && t.Labels.Any(l => l.Name == "Dica")));
        // Active holds both chips; ordering by membership in the priority group puts the label
        // chip first.
        Assert.Equal([dica, high], search.Active.OrderBy(o => o.Group == TaskSearchViewModel.PriorityGroup));
        // Removing the priority chip deselects it, leaving only the label filter in force.
        search.RemoveFilterCommand.Execute(high);
        Assert.Equal(dica, Assert.Single(search.Active));
        Assert.Equal(main.Tasks.Count, main.Tasks.Count(t => t.Labels.Any(l => l.Name == "Dica")));

        // ClearAll drops every chip and also empties the search text.
        high.IsSelected = true;
        search.Query = "cartão";
        search.ClearAllCommand.Execute(null);
        Assert.Empty(search.Active);
        Assert.Equal((all, ""), (main.Tasks.Count, search.Query));
    }

    /// <summary>
    /// Copies the task's fields and its current Version into a TaskChanges carrying the new due
    /// date.
    /// </summary>
    private static TaskChanges Changes(TaskItem task, DateOnly due) =>
        new(task.Title, due, task.Priority, task.BoardId, task.LabelIds, task.Version, task.Recurrence, task.Description, null, task.StartDate);
}
