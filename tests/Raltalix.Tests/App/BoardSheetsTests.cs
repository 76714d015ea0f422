using System.Text;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Server;
using Raltalix.Services;
using Raltalix.ViewModels;

namespace Raltalix.Tests.App;

/// <summary>The sheets of a board: settings and structure, archive, automations, integrations, import, save as template.</summary>
[Collection(nameof(AppTestPlatform))]
public class BoardSheetsTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test starts with the hooks reset.
    /// </summary>
    public BoardSheetsTests() => AppTestPlatform.Reset();

    /// <summary>A new account on the stand-in, signed in, with its main screen loaded.</summary>
    private static Task<(MainViewModel Main, ServerConnection Server)> SignedInAsync(
        StandIn server, Func<SheetViewModel, Task>? sheets = null, string email = "ana@example.com") =>
        AppTestPlatform.SignedInMainAsync(server, null, sheets, email);

    /// <summary>
    /// Single needs exactly one option with a BoardId when it is called, so tests call this before
    /// creating other boards or after those boards are gone.
    /// </summary>
    private static BoardOption Welcome(MainViewModel main) => main.Boards.Single(b => b.BoardId is not null);

    /// <summary>Puts the account's workspace on the paid plan, as only a test's own code can.</summary>
    private static async Task PayAsync(StandIn server, ServerConnection c)
    {
        // The plan is set in the server's own Store, taken from its service container, so the
        // client API never sees a way to pay.
        var store = server.App.Services.GetRequiredService<Store>();
        var tenant = (await c.Account.GetMeAsync()).TenantId;
        // The write is made under store.Gate, the lock the store exposes for its shared tables.
        // The plan runs until 30 days from now.
        lock (store.Gate)
            store.Plans[tenant] = new TenantPlan(PlanKind.Paid, DateTime.UtcNow.AddDays(30));
    }

    /// <summary>
    /// The sheet may already have started its load. ExecutionTask waits for that run, and when it
    /// is null (never executed) the helper returns an already completed task.
    /// </summary>
    private static Task Loaded(CommunityToolkit.Mvvm.Input.IRelayCommand load) =>
        ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)load).ExecutionTask ?? Task.CompletedTask;

    [AvaloniaFact]
    public async Task BoardSettings_EditTheStructureSave_AndOpenAutomationsIntegrationsAndSaveAsTemplate()
    {
        await using var server = StandIn.Start();
        var opened = new List<SheetViewModel>();
        // Each opened sheet is recorded in order. Sheets opened from inside the settings sheet
        // come back into this same callback.
        async Task Sheets(SheetViewModel sheet)
        {
            opened.Add(sheet);
            switch (sheet)
            {
                case BoardSettingsViewModel s:
                    s.Name = "Obra";
                    // The edits run one after another on shifting indexes: removing Columns[1]
                    // moves the later columns down before MoveColumnUp acts on the new Columns[1].
                    s.AddColumnCommand.Execute(null);
                    s.Columns[^1].Name = "Revisão";
                    // Removal is awaited because it is asynchronous. Any confirmation it asks for
                    // goes to Yes, which always confirms.
                    await s.RemoveColumnCommand.ExecuteAsync(s.Columns[1]);
                    s.MoveColumnUpCommand.Execute(s.Columns[1]);
                    s.Columns[0].SetColorCommand.Execute(ColorPalette.Colors[3]);
                    await s.RemoveLabelCommand.ExecuteAsync(s.Labels[0]);
                    s.AddLabelCommand.Execute(null);
                    s.Labels[^1].Name = "Urgente";
                    s.Fields[0].AddOptionCommand.Execute(null);
                    // The new option is added before the first one is removed, and the colour then
                    // goes to what is now the first option, Médio.
                    s.Fields[0].RemoveOptionCommand.Execute(s.Fields[0].Options[0]);
                    s.Fields[0].Options[0].SetColorCommand.Execute(ColorPalette.Colors[5]);
                    s.AddFieldCommand.Execute(null);
                    // Moving the new field up puts it before Esforço, which is the order the field
                    // assertions expect.
                    s.MoveFieldUpCommand.Execute(s.Fields[1]);

                    // None of these three is awaited. Each opens a nested sheet that this callback
                    // handles, and that sheet closes itself through its own branch.
                    s.OpenAutomationsCommand.Execute(null);
                    s.OpenIntegrationsCommand.Execute(null);
                    s.SaveAsTemplateCommand.Execute(null);
                    // Skipping the settings sheet itself avoids waiting on its own Closed task,
                    // which completes only after the save below. Saving happens after the nested
                    // sheets so their work is done first.
                    await Task.WhenAll(opened.Skip(1).Select(o => o.Closed));
                    await s.SaveCommand.ExecuteAsync(null);
                    break;
                // The template is saved while the rename to Obra is still unsaved, so it keeps the
                // board's earlier name, Comece por aqui.
                case SaveTemplateViewModel t:
                    await Loaded(t.LoadCommand);
                    t.IncludeTasks = true;
                    await t.SaveCommand.ExecuteAsync(null);
                    break;
                default:
                    // Automations and integrations are only opened here and then cancelled.
                    sheet.CancelCommand.Execute(null);
                    break;
            }
            await sheet.Closed;
        }
        var (main, c) = await SignedInAsync(server, Sheets);
        using var _ = c;
        var welcome = Welcome(main);
        await main.SelectBoardAsync(welcome);

        await main.OpenBoardSettingsCommand.ExecuteAsync(null);

        // The opened list proves the order: settings first, then the three sheets opened from it.
        Assert.Equal([typeof(BoardSettingsViewModel), typeof(AutomationsViewModel), typeof(IntegrationsViewModel), typeof(SaveTemplateViewModel)],
            opened.Select(o => o.GetType()));
        var scope = TaskScope.Board(welcome.BoardId);
        var columns = await c.BoardQueries.GetColumnsAsync(scope);
        // Columns are ordered by Position, because the returned order is not what the test checks.
        Assert.Equal(["Concluído", "A fazer", "Revisão"], columns.OrderBy(col => col.Position).Select(col => col.Name));
        Assert.Equal(ColorPalette.Colors[3], columns.Single(col => col.Name == "Concluído").Color);
        Assert.Equal(["Experimente", "Urgente"], (await c.BoardQueries.GetLabelsAsync(scope)).Select(l => l.Name));
        var fields = (await c.BoardQueries.GetFieldsAsync(scope)).OrderBy(f => f.Position).ToList();
        Assert.Equal(["Novo campo", "Esforço"], fields.Select(f => f.Name));
        Assert.Equal(["Médio", "Grande", "Opção 4"], fields[1].Options.Select(o => o.Name));
        Assert.Equal(ColorPalette.Colors[5], fields[1].Options[0].Color);
        // The main screen's board name and columns are refreshed from the saved settings without
        // another LoadAsync.
        Assert.Equal("Obra", main.SelectedBoard!.Name);
        Assert.Equal(["Concluído", "A fazer", "Revisão"], main.Columns.Select(col => col.Column.Name));
        var template = Assert.Single(await c.Templates.GetAllAsync(), t => t.Name == "Comece por aqui");
        Assert.True(template.TaskCount > 0);
    }

    [AvaloniaFact]
    public async Task BoardSettings_MoveAColumnAway_RenameThePersonalBoard_ArchiveAndDeleteBoards()
    {
        await using var server = StandIn.Start();
        // act is replaced before each OpenBoardSettings call, so one callback serves every step.
        // The cast fails if any other kind of sheet opens.
        Func<BoardSettingsViewModel, Task> act = _ => Task.CompletedTask;
        async Task Sheets(SheetViewModel sheet)
        {
            await act((BoardSettingsViewModel)sheet);
            await sheet.Closed;
        }
        var (main, c) = await SignedInAsync(server, Sheets);
        using var _ = c;
        var welcome = Welcome(main);
        await main.SelectBoardAsync(welcome);
        var moved = main.Columns[1].Column;

        act = async s =>
        {
            // Moving a column away takes effect at once, without Save. The column ends up with a
            // null BoardId, the scope of the personal board, and leaves the main screen's columns.
            await s.MoveColumnCommand.ExecuteAsync(s.Columns[1]);
            s.CancelCommand.Execute(null);
        };
        await main.OpenBoardSettingsCommand.ExecuteAsync(null);
        Assert.Null(Assert.Single(await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null)), col => col.Id == moved.Id).BoardId);
        Assert.DoesNotContain(main.Columns, col => col.Column.Id == moved.Id);

        await main.SelectBoardAsync(main.Boards.Single(b => b.IsPersonal));
        act = s =>
        {
            // The surrounding spaces are trimmed, so the personal board's name is saved as Casa.
            s.Name = "  Casa ";
            return s.SaveCommand.ExecuteAsync(null);
        };
        await main.OpenBoardSettingsCommand.ExecuteAsync(null);
        Assert.Equal("Casa", (await c.Account.GetMeAsync()).PersonalBoardName);
        Assert.Equal("Casa", main.SelectedBoard!.Name);

        await main.SelectBoardAsync(Welcome(main));
        // Archiving the selected board moves the selection to the personal board.
        act = s => s.ArchiveBoardCommand.ExecuteAsync(null);
        await main.OpenBoardSettingsCommand.ExecuteAsync(null);
        Assert.Equal(welcome.BoardId, Assert.Single(await c.Boards.GetArchivedBoardsAsync()).Id);
        Assert.True(main.SelectedBoard!.IsPersonal);

        var other = await c.Boards.CreateBoardAsync("Outro");
        // The board is made through the client, so the main screen has to reload before it can
        // select it.
        await main.LoadAsync();
        await main.SelectBoardAsync(main.Boards.Single(b => b.BoardId == other.Id));
        act = s => s.DeleteBoardCommand.ExecuteAsync(null);
        await main.OpenBoardSettingsCommand.ExecuteAsync(null);
        Assert.DoesNotContain(await c.BoardQueries.GetBoardsAsync(), b => b.Id == other.Id);
        Assert.DoesNotContain(main.Boards, b => b.BoardId == other.Id);
    }

    [AvaloniaFact]
    public async Task BoardSettings_AGuestLeavesASharedBoard()
    {
        await using var server = StandIn.Start();
        var (ana, c) = await SignedInAsync(server);
        using var _ = c;
        var board = await c.Boards.CreateBoardAsync("Obra");
        var (bruno, b) = await SignedInAsync(server, sheet =>
        {
            ((BoardSettingsViewModel)sheet).LeaveBoardCommand.Execute(null);
            return sheet.Closed;
        }, "bruno@example.com");
        using var __ = b;
        // Sharing happens after Bruno's first load, so he reloads to see the shared board.
        await c.People.ShareBoardAsync(board.Id, (await b.Account.GetMeAsync()).Id, SharePermission.Edit);
        await bruno.LoadAsync();
        await bruno.SelectBoardAsync(bruno.Boards.Single(o => o.BoardId == board.Id));
        Assert.True(bruno.SelectedBoard!.IsShared);

        await bruno.OpenBoardSettingsCommand.ExecuteAsync(null);

        Assert.DoesNotContain(await b.BoardQueries.GetBoardsAsync(), o => o.Id == board.Id);
        Assert.DoesNotContain(bruno.Boards, o => o.BoardId == board.Id);
        // From the owner's side, Bruno is also gone from the board's people.
        Assert.DoesNotContain(await c.People.GetBoardPeopleAsync(board.Id), p => p.Email == "bruno@example.com");
    }

    [AvaloniaFact]
    public async Task BoardSettings_AViewOnlyGuestManagesNobody_AndTheServerRefusesIt()
    {
        await using var server = StandIn.Start();
        var (_, c) = await SignedInAsync(server);
        using var _ = c;
        var board = await c.Boards.CreateBoardAsync("Obra");
        // Caio is invited with edit rights so that there is another person whom a view-only guest
        // might try to manage.
        await AppTestPlatform.RegisterAsync(server, "caio@example.com");
        await c.People.InviteToBoardAsync(board.Id, "caio@example.com", SharePermission.Edit);
        PeopleEditorViewModel? people = null;
        var (bruno, b) = await SignedInAsync(server, sheet =>
        {
            // The people editor is captured so that it can be inspected after the sheet closes.
            people = ((BoardSettingsViewModel)sheet).PeopleEditor;
            sheet.CancelCommand.Execute(null);
            return sheet.Closed;
        }, "bruno@example.com");
        using var __ = b;
        var brunoId = (await b.Account.GetMeAsync()).Id;
        await c.People.ShareBoardAsync(board.Id, brunoId, SharePermission.View);
        await bruno.LoadAsync();
        await bruno.SelectBoardAsync(bruno.Boards.Single(o => o.BoardId == board.Id));

        await bruno.OpenBoardSettingsCommand.ExecuteAsync(null);

        Assert.False(people!.CanManage);
        // A view-only guest can remove only himself from the board.
        Assert.Equal(brunoId, Assert.Single(people.People, p => p.CanRemove).Person.UserId);
        var caio = people.People.Single(p => p.Person.Email == "caio@example.com").Person.UserId;
        // The hidden controls are not the only guard: the server refuses each of these calls, and
        // the client raises UnauthorizedAccessException.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => b.People.UnshareBoardAsync(board.Id, caio));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => b.People.ShareBoardAsync(board.Id, caio, SharePermission.View));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => b.People.InviteToBoardAsync(board.Id, "dora@example.com", SharePermission.View));
        // Leaving is still allowed, and afterwards the board is no longer in his list.
        await b.People.UnshareBoardAsync(board.Id, brunoId);
        Assert.DoesNotContain(await b.BoardQueries.GetBoardsAsync(), o => o.Id == board.Id);
    }

    [AvaloniaFact]
    public async Task Archive_ListsArchivedBoardsColumnsAndTasks_RestoresEach_AndDeletesForGood()
    {
        await using var server = StandIn.Start();
        ArchiveViewModel? archive = null;
        Func<ArchiveViewModel, Task> act = _ => Task.CompletedTask;
        async Task Sheets(SheetViewModel sheet)
        {
            archive = (ArchiveViewModel)sheet;
            await Loaded(archive.LoadCommand);
            await act(archive);
            // Every archive sheet is cancelled after its checks, so Closed completes and the
            // opening command returns.
            sheet.CancelCommand.Execute(null);
        }
        var (main, c) = await SignedInAsync(server, Sheets);
        using var _ = c;
        var welcome = Welcome(main);
        var columns = await c.BoardQueries.GetColumnsAsync(welcome.Scope);
        var tasks = await c.TaskQueries.GetTasksAsync(welcome.Scope, TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        // The switch deconstructs the first two tasks of the first column and throws if it holds
        // fewer than two.
        var (task, other) = tasks.Where(t => t.ColumnId == columns[0].Id).ToList() switch { var l => (l[0], l[1]) };
        await c.Tasks.ArchiveAsync(task.Id);
        await c.Tasks.ArchiveAsync(other.Id);
        await c.Boards.ArchiveColumnAsync(columns[1].Id);
        var gone = await c.Boards.CreateBoardAsync("Velho");
        await c.Boards.ArchiveBoardAsync(gone.Id);
        // With the welcome board archived as well, the first visit lists two archived boards and
        // no archived column.
        await c.Boards.ArchiveBoardAsync(welcome.BoardId!.Value);
        await main.LoadAsync();

        act = async a =>
        {
            Assert.Equal(["Comece por aqui", "Velho"], a.Boards.Select(i => i.Title).Order());
            Assert.Empty(a.Columns);
            // Lower-case velho matches Velho, so the filter ignores case.
            a.Query = "velho";
            Assert.Equal("Velho", Assert.Single(a.Boards).Title);
            // Velho is deleted for good while the filter shows it alone. Clearing the query then
            // leaves only the welcome board to restore.
            await a.DeleteCommand.ExecuteAsync(a.Boards[0]);
            a.Query = "";
            await a.RestoreCommand.ExecuteAsync(a.Boards.Single());
            Assert.Empty(a.Boards);
        };
        await main.OpenArchiveCommand.ExecuteAsync(null);
        Assert.Empty(await c.Boards.GetArchivedBoardsAsync());
        Assert.DoesNotContain(await c.BoardQueries.GetBoardsAsync(), b => b.Id == gone.Id);
        Assert.Contains(main.Boards, b => b.BoardId == welcome.BoardId);

        // With the welcome board selected again, the archive shows its archived column and tasks.
        await main.SelectBoardAsync(Welcome(main));
        act = async a =>
        {
            Assert.Equal(columns[1].Name, Assert.Single(a.Columns).Title);
            // The archived column cannot be deleted from this list, only restored.
            Assert.False(a.Columns[0].CanDelete);
            Assert.All([task.Id, other.Id], id => Assert.Contains(a.Tasks, i => i.Id == id));
            await a.RestoreCommand.ExecuteAsync(a.Columns[0]);
            await a.RestoreCommand.ExecuteAsync(a.Tasks.Single(i => i.Id == task.Id));
            await a.DeleteCommand.ExecuteAsync(a.Tasks.Single(i => i.Id == other.Id));
            Assert.True(a.IsEmpty);
        };
        await main.OpenArchiveCommand.ExecuteAsync(null);
        Assert.Contains(await c.BoardQueries.GetColumnsAsync(welcome.Scope), col => col.Id == columns[1].Id);
        var active = await c.TaskQueries.GetTasksAsync(welcome.Scope, TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        Assert.Contains(active, t => t.Id == task.Id);
        // Neither task stays archived: one is restored and the other deleted.
        Assert.Empty(await c.TaskQueries.GetTasksAsync(TaskScope.All, TaskListFilter.Archived, DateOnly.FromDateTime(DateTime.Now)));
        Assert.Contains(main.Columns, col => col.Column.Id == columns[1].Id);
    }

    [Fact]
    public async Task Automations_FreePlanShowsTheServersMessage_ThenAddToggleFireAndDelete()
    {
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        var board = Welcome(main).BoardId!.Value;
        var columns = await c.BoardQueries.GetColumnsAsync(TaskScope.Board(board));
        // The sheet is built directly, without the UI thread, so a plain [Fact] is enough.
        var sheet = new AutomationsViewModel(board, c.Automations, c.BoardQueries, c.People, new Yes());
        await sheet.LoadCommand.ExecuteAsync(null);
        sheet.SelectedTrigger = AutomationsViewModel.Triggers.Single(t => t.As<AutomationTrigger>() == AutomationTrigger.MovedToColumn);
        sheet.SelectedTriggerColumn = sheet.Columns.Single(col => col.As<Guid>() == columns[1].Id);
        sheet.SelectedAction = AutomationsViewModel.Actions.Single(a => a.As<AutomationAction>() == AutomationAction.SetPriority);
        sheet.SelectedPriority = AutomationsViewModel.Priorities.Single(p => p.As<TaskPriority>() == TaskPriority.High);

        // On the free plan the server refuses the rule, and its message is shown as the sheet's
        // error.
        await sheet.AddCommand.ExecuteAsync(null);
        Assert.Equal("Automações fazem parte da assinatura.", sheet.Error);
        Assert.False(sheet.HasAutomations);

        // The same sheet, with its choices still set, adds the rule once the plan is paid.
        await PayAsync(server, c);
        await sheet.AddCommand.ExecuteAsync(null);
        var rule = Assert.Single(sheet.Automations);
        Assert.Equal($"Quando uma tarefa entrar em {columns[1].Name}, mudar a prioridade para Alta", rule.Description);
        Assert.Null(sheet.Error);

        // Creates a task in the first column and moves it into the trigger column, then reads the
        // priority the rule may have set.
        async Task<TaskPriority> MovedPriority()
        {
            var task = await c.Tasks.CreateAsync(new NewTask("Pintar", board, columns[0].Id));
            await c.Tasks.MoveToColumnAsync(task.Id, columns[1].Id);
            return (await c.TaskQueries.GetTasksAsync(TaskScope.Board(board), TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now)))
                .Single(t => t.Id == task.Id).Priority;
        }
        Assert.Equal(TaskPriority.High, await MovedPriority());
        // Setting IsEnabled sends the change with nothing to await, so the 200 ms delay gives the
        // request time to reach the server.
        rule.IsEnabled = false;
        await Task.Delay(200, TestContext.Current.CancellationToken);
        Assert.False(Assert.Single(await c.Automations.GetAsync(board)).Enabled);
        Assert.NotEqual(TaskPriority.High, await MovedPriority());

        await sheet.DeleteCommand.ExecuteAsync(rule);
        Assert.Empty(await c.Automations.GetAsync(board));
        Assert.False(sheet.HasAutomations);
    }

    [Fact]
    public async Task Integrations_AddTestsAtOnce_EditEventsToggleTestAndDelete()
    {
        await using var server = StandIn.Start("http://127.0.0.1:0", "--allow-http-webhooks", "true");
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        await PayAsync(server, c);
        var board = Welcome(main).BoardId!.Value;
        using var hook = new HookListener();
        var url = hook.Url;
        var sheet = new IntegrationsViewModel(board, c.Webhooks, new Yes());
        await sheet.LoadCommand.ExecuteAsync(null);

        sheet.Kind = IntegrationsViewModel.Kinds.Single(k => k.As<WebhookKind>() == WebhookKind.Json);
        sheet.Url = url;
        // Adding a webhook sends a test delivery straight away, which the listener receives.
        await sheet.AddCommand.ExecuteAsync(null);
        Assert.Contains("Teste do Raltalix", await hook.ReceiveAsync());
        var item = Assert.Single(sheet.Items);
        Assert.Equal([WebhookEvent.TaskCreated, WebhookEvent.TaskCompleted], item.Webhook.Events);
        // On success the address box is cleared and no error is left.
        Assert.Equal("", sheet.Url);
        Assert.Null(sheet.ErrorMessage);

        sheet.EditEventsCommand.Execute(item);
        // Clearing TaskCompleted in the first group and toggling every event of the third group
        // gives the five events expected below.
        item.EditGroups[0].Events.Single(e => e.Event == WebhookEvent.TaskCompleted).IsSelected = false;
        item.EditGroups[2].ToggleAllCommand.Execute(null);
        await sheet.SaveEventsCommand.ExecuteAsync(item);
        var events = Assert.Single(await c.Webhooks.GetAsync(board)).Events;
        Assert.Equal([WebhookEvent.TaskCreated, WebhookEvent.TaskCommented, WebhookEvent.ChecklistItemAdded,
            WebhookEvent.ChecklistItemDone, WebhookEvent.AttachmentAdded], events);
        Assert.False(item.IsEditing);

        item.IsEnabled = false;
        // Each toggle is given 200 ms to reach the server before it is read back.
        await Task.Delay(200, TestContext.Current.CancellationToken);
        Assert.False(Assert.Single(await c.Webhooks.GetAsync(board)).Enabled);
        item.IsEnabled = true;
        await Task.Delay(200, TestContext.Current.CancellationToken);
        Assert.True(Assert.Single(await c.Webhooks.GetAsync(board)).Enabled);

        await sheet.TestCommand.ExecuteAsync(item);
        Assert.Contains("Teste do Raltalix", await hook.ReceiveAsync());
        // A manual test records LastSentAt on the listed webhook.
        Assert.NotNull(Assert.Single(sheet.Items).Webhook.LastSentAt);

        await sheet.DeleteCommand.ExecuteAsync(sheet.Items[0]);
        Assert.Empty(await c.Webhooks.GetAsync(board));
        Assert.False(sheet.HasItems);

        // Testing a webhook after it has been deleted reports an error instead of throwing.
        await sheet.TestCommand.ExecuteAsync(item);
        Assert.NotNull(sheet.ErrorMessage);
    }

    [Fact]
    public async Task Integrations_RefuseTheFreePlanAndAnUnsafeAddress_WithTheServersMessage()
    {
        // Started without the flag, so a loopback address is refused even over https.
        await using var server = StandIn.Start();
        var (main, c) = await SignedInAsync(server);
        using var _ = c;
        var sheet = new IntegrationsViewModel(Welcome(main).BoardId!.Value, c.Webhooks, new Yes()) { Url = "https://127.0.0.1/hook" };

        await sheet.AddCommand.ExecuteAsync(null);
        // The plan check comes first: on the free plan the address is never judged.
        Assert.Equal("Integrações fazem parte da assinatura.", sheet.ErrorMessage);

        await PayAsync(server, c);
        await sheet.AddCommand.ExecuteAsync(null);
        // The sheet shows exactly the message WebhookUrlPolicy gives for this address, passed
        // through from the server unchanged.
        Assert.Equal(Assert.Throws<DomainException>(() => new WebhookUrlPolicy(false).Validate(sheet.Url)).Message, sheet.ErrorMessage);
        // The refused address is kept so that it can be corrected.
        Assert.Equal("https://127.0.0.1/hook", sheet.Url);
        Assert.Empty(await c.Webhooks.GetAsync(Welcome(main).BoardId!.Value));
    }

    /// <summary>
    /// Accented header names survive because the text is encoded as UTF-8.
    /// </summary>
    private static MemoryStream Csv(string text) => new(Encoding.UTF8.GetBytes(text));

    [AvaloniaFact]
    public async Task Import_FromThePicker_ReadsACsvMarksADoneColumn_AndOpensTheNewBoard()
    {
        await using var server = StandIn.Start();
        async Task Sheets(SheetViewModel sheet)
        {
            switch (sheet)
            {
                case BoardPickerViewModel picker:
                    // Not awaited: the import sheet opens through this same callback while the
                    // picker is still open.
                    picker.ImportCommand.Execute(null);
                    break;
                case ImportBoardViewModel import:
                    // The text is separated by semicolons, and its last task leaves the deadline
                    // empty.
                    const string text = "Título;Status;Prazo\nComprar tinta;A fazer;20/12/2030\nPintar;Revisão;\n";
                    import.Read(Csv(text), "obra.json", text.Length);
                    // A .json name is refused by its extension before the contents are read, and
                    // no file is kept.
                    Assert.Equal(("Escolha um arquivo .csv, .tsv, .txt.", false), (import.ErrorMessage, import.HasFile));
                    import.Read(Csv(text), "obra.csv", text.Length);
                    // The board name is taken from the file name without its extension. The counts
                    // come from the rows: two tasks, and no labels or fields.
                    Assert.Equal(("obra", "2 tarefas, 0 etiquetas e 0 campos"), (import.BoardName, import.Summary));
                    Assert.Equal([("A fazer", "1 tarefa"), ("Revisão", "1 tarefa")], import.Columns.Select(r => (r.Name, r.Count)));
                    import.BoardName = "Obra";
                    import.Columns[1].IsDone = true;
                    await import.ImportCommand.ExecuteAsync(null);
                    break;
            }
            await sheet.Closed;
        }
        var (main, c) = await SignedInAsync(server, Sheets);
        using var _ = c;

        // The board is imported from the picker, and then the new board becomes the selected one.
        await main.ChooseBoardCommand.ExecuteAsync(null);

        Assert.Equal("Obra", main.SelectedBoard!.Name);
        var columns = await c.BoardQueries.GetColumnsAsync(main.SelectedBoard.Scope);
        // Marking the second column as done in the sheet makes it a Done column on the server.
        Assert.Equal([("A fazer", ColumnKind.Normal), ("Revisão", ColumnKind.Done)], columns.Select(col => (col.Name, col.Kind)));
        Assert.Equal(["Comprar tinta", "Pintar"], main.Tasks.Select(t => t.Title));
    }

    [Fact]
    public async Task Import_AFileWithoutATitleColumn_TakesTheFirstColumnAndSaysSo()
    {
        await using var server = StandIn.Start();
        var (_, c) = await SignedInAsync(server);
        using var __ = c;
        var import = new ImportBoardViewModel(c.Imports);
        const string text = "Coisa;Status\nLixar a porta;A fazer\n";

        import.Read(Csv(text), "casa.csv", text.Length);
        await import.ImportCommand.ExecuteAsync(null);

        // With no recognised title header, the first column, Coisa, gives the titles, and one
        // warning says so.
        Assert.Equal("Nenhuma coluna de título reconhecida (como \"Título\" ou \"Nome\"): usando \"Coisa\".", Assert.Single(import.Warnings));
        // CreatedBoardId gives the board that the import made, whose single task is then read
        // back.
        var tasks = await c.TaskQueries.GetTasksAsync(TaskScope.Board(import.CreatedBoardId), TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        Assert.Equal("Lixar a porta", Assert.Single(tasks).Title);
    }
}
