/*
 * The main screen's core: the services of the signed-in connection, the boards to switch between
 * (the personal board, each board, and the all-boards, My Day and shared-with-me cards), and the
 * selected board's columns, labels, fields and tasks, shown as BoardColumnViewModels holding
 * TaskCardViewModels. LoadAsync fills the screen; choosing a board reloads its contents and every
 * change reloads the tasks from the server. As IColumnEditor it runs quick add (the title read by
 * QuickTaskParser) and the column menu (a change to a copy of the columns, saved with the board's
 * settings); as ITaskActions it runs the task changes the task sheet hands back. Sheets go through
 * the show-sheet function and dialogs through the dialog service the shell passes in.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Core.Stats;
using Raltalix.Services;
using Raltalix.Services.Offline;

namespace Raltalix.ViewModels;

public partial class MainViewModel
{
    private readonly HttpAccount _api;
    private readonly IBoardService _boardService;
    private readonly IBoardQueries _boardQueries;
    private readonly ITaskService _taskService;
    private readonly ITaskQueries _taskQueries;
    private readonly ITaskBulkService _bulkTaskService;
    private readonly IPeopleService _peopleService;
    private readonly IChecklistService _checklists;
    private readonly ICommentService _comments;
    private readonly ITaskLinkService _links;
    private readonly HttpAttachmentService _attachments;
    private readonly ITemplateService _templates;
    private readonly ICompanyService _companies;
    private readonly INotificationService _notifications;
    private readonly IAutomationService _automations;
    private readonly IWebhookService _webhooks;
    private readonly IImportService _imports;
    private readonly IStatsService _stats;
    private readonly IDialogService _dialogService;
    private readonly Func<SheetViewModel, Task> _showSheet;
    private readonly OfflineState _status;
    private readonly OfflineSync _sync;
    private readonly UserPhotos _photos = new();
    private readonly OfflineCache _apiClient;

    private Guid _currentUserId;
    private string _userName = string.Empty;
    private string? _personalBoardName;
    private PlanStatus? _plan;
    private List<Board> _boardList = [];
    private List<BoardColumn> _loadedColumns = [];
    private Dictionary<Guid, Label> _loadedLabels = [];
    private List<BoardField> _loadedFields = [];
    /// <summary>The loaded cards in board order: by column, then by place in the column.</summary>
    private List<TaskCardViewModel> _loadedCards = [];
    /// <summary>Each task's last copy and its card, so an unchanged task keeps its card between loads.</summary>
    private readonly Dictionary<Guid, (TaskItem Task, TaskCardViewModel Card)> _cardCache = [];
    private readonly List<ListColumnOption> _listExtra = [];
    private readonly HashSet<Guid> _selected = [];
    private (Guid, DateTime)? _justHeld;
    private int _loadVersion;
    private Avalonia.Threading.DispatcherTimer? _noticeTimer;
    private List<TaskItem> _dashboardTasks = [];
    private List<BoardColumn> _dashboardArchivedColumns = [];
    private int _placing;

    public MainViewModel(ServerConnection connection, IDialogService dialogs, Func<SheetViewModel, Task> showSheet)
    {
        _api = connection.Account;
        _boardService = connection.Boards;
        _boardQueries = connection.BoardQueries;
        _taskService = connection.Tasks;
        _taskQueries = connection.TaskQueries;
        _bulkTaskService = connection.TaskBulk;
        _peopleService = connection.People;
        _checklists = connection.Checklists;
        _comments = connection.Comments;
        _links = connection.Links;
        _attachments = connection.Attachments;
        _templates = connection.Templates;
        _companies = connection.Companies;
        _notifications = connection.Notifications;
        _automations = connection.Automations;
        _webhooks = connection.Webhooks;
        _imports = connection.Imports;
        _stats = connection.Stats;
        _dialogService = dialogs;
        _showSheet = showSheet;
        _status = connection.Offline;
        _apiClient = connection.Cache;
        _sync = connection.Sync;
        _status.Changed += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(OnConnectionChanged);
        Search = new TaskSearchViewModel(_taskQueries);
        Search.Changed += ApplySearch;
        Dashboard.IncludeArchivedChanged += () => _ = ShowDashboardAsync();
        UseSettingsServices(connection);
    }

    /// <summary>Raised when the person asks to sign out; the shell ends the session.</summary>
    public event EventHandler? SignOutRequested;

    /// <summary>Set once the account is deleted; the shell then returns to sign-in.</summary>
    [ObservableProperty] private bool _accountDeleted;

    [ObservableProperty] private bool _isSelecting;

    [ObservableProperty] private bool _isApplyingBulk;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BulkParentCandidates), nameof(BulkBlockerCandidates))]
    private string _bulkTargetQuery = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))] private ActionNotice? _notice;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowListBoardColumn), nameof(ListMinWidth), nameof(SelectedBoardName))]
    private BoardOption? _selectedBoard;

    /// <summary>Which of the board's tasks load: the active ones, or those due today, overdue or archived.</summary>
    [ObservableProperty] private TaskListFilter _selectedFilter = TaskListFilter.Active;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsKanban), nameof(IsList), nameof(IsCalendar), nameof(IsTimeline), nameof(IsDashboard))]
    private ViewMode _viewMode = ViewMode.Kanban;

    /// <summary>The task last opened or held; the task sheet shows it.</summary>
    [ObservableProperty] private TaskCardViewModel? _currentTask;

    /// <summary>Why the boards or tasks could not be read; null when they were.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string? _error;

    /// <summary>The unread notifications, for the bell.</summary>
    [ObservableProperty] private int _unreadCount;

    public bool HasError => Error is not null;

    public bool IsKanban => ViewMode == ViewMode.Kanban;

    public string SelectedBoardName => SelectedBoard?.Name ?? string.Empty;

    /// <summary>Every entry of the board switcher.</summary>
    public ObservableCollection<BoardOption> Boards { get; } = [];

    /// <summary>The kanban's columns, each with its visible cards.</summary>
    public ObservableCollection<BoardColumnViewModel> Columns { get; } = [];

    /// <summary>The visible cards: the loaded ones that pass the search and the filters.</summary>
    public IReadOnlyList<TaskCardViewModel> Tasks { get; private set; } = [];

    public ObservableCollection<ListColumnHeader> ListExtraHeaders { get; } = [];

    public ListSortState ListSort { get; } = new();

    /// <summary>The statistics of the selected board (RefreshDashboard fills them).</summary>
    public DashboardViewModel Dashboard { get; } = new();

    /// <summary>
    /// The free plan's limit, in the server's words, once no more boards can be created; null while
    /// they can. The board picker shows it and turns off new boards and imports.
    /// </summary>
    public string? BoardLimitText => _plan is { CanCreateBoard: false } plan
        ? PlanService.BoardLimitMessage(plan.BoardsAllowed ?? 0, plan.ManagedByAdmin)
        : null;

    private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>Who is signed in, the plan and the boards; then the personal board's contents.</summary>
    public async Task LoadAsync()
    {
        try
        {
            var me = await _api.GetMeAsync();
            _currentUserId = me.Id;
            _userName = me.Name;
            _personalBoardName = me.PersonalBoardName;
            await LoadBoardsAsync(null, false);
            await RefreshUnreadAsync();
            await LoadUserAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
        }
    }

    /// <summary>
    /// Reads the boards and the plan again and selects the board <paramref name="selectBoardId"/>
    /// (null for the personal board), or the all-boards card; a board that is gone falls back to
    /// the personal one. The selected board's contents load with it.
    /// </summary>
    private async Task LoadBoardsAsync(Guid? selectBoardId, bool selectAllBoards)
    {
        try
        {
            _boardList = await _boardQueries.GetBoardsAsync();
            _plan = await _api.GetPlanAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Error = ex.Message;
            return;
        }
        OnPropertyChanged(nameof(BoardLimitText));

        var personal = BoardOption.Personal(_personalBoardName);
        var options = new List<BoardOption> { BoardOption.AllBoards(), BoardOption.MyDay(), BoardOption.SharedTasks(), personal };
        options.AddRange(_boardList.Select(b => new BoardOption(b.Id, b.Name, access: b.Access, ownerName: b.OwnerName)));
        Boards.Clear();
        foreach (var option in options) Boards.Add(option);

        var selected = selectAllBoards
            ? options[0]
            : options.FirstOrDefault(o => !o.IsAllBoards && o.BoardId == selectBoardId) ?? personal;
        await SelectBoardAsync(selected);
    }

    /// <summary>Shows <paramref name="board"/>: its columns, labels, fields and tasks.</summary>
    public async Task SelectBoardAsync(BoardOption board)
    {
        SelectedBoard = board;
        await LoadBoardContentsAsync();
    }

    /// <summary>The selected board's columns, labels and fields, then its tasks.</summary>
    private async Task LoadBoardContentsAsync()
    {
        if (SelectedBoard is not { } board) return;
        var scope = board.Scope;
        try
        {
            var columns = _boardQueries.GetColumnsAsync(scope);
            var labels = _boardQueries.GetLabelsAsync(scope);
            var fields = _boardQueries.GetFieldsAsync(scope);
            await Task.WhenAll(columns, labels, fields);
            if (board != SelectedBoard) return;
            // Several boards' columns go in switcher order, each board's in its own order.
            var order = Boards.Where(b => !b.IsAllBoards).Select(b => b.BoardId).ToList();
            _loadedColumns = columns.Result.OrderBy(c => order.IndexOf(c.BoardId)).ThenBy(c => c.Position).ToList();
            _loadedLabels = labels.Result.ToDictionary(l => l.Id);
            _loadedFields = fields.Result;
            Error = _status.IsOffline ? OfflineMessage : null;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            if (ex is ServerUnavailableException offline) _status.ReportOffline(offline);
            Error = ex.Message;
            return;
        }
        // Cards show column and label names, so none is kept across a structure change.
        _cardCache.Clear();
        await LoadTasksAsync();
    }

    /// <summary>
    /// Reads the selected board's tasks under the selected filter and shows them. A load that a
    /// later load, a board change or a bulk removal overtook is dropped.
    /// </summary>
    private async Task LoadTasksAsync()
    {
        if (SelectedBoard is not { } board) return;
        var version = ++_loadVersion;
        var today = Today;
        List<TaskItem> tasks;
        try
        {
            tasks = await _taskQueries.GetTasksAsync(board.Scope, SelectedFilter, today);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            if (ex is ServerUnavailableException offline) _status.ReportOffline(offline);
            Error = ex.Message;
            return;
        }
        if (version != _loadVersion || board != SelectedBoard) return;

        if (board.IsMyDay) tasks = OnlyMyDay(tasks, _loadedColumns, today);
        else if (board.IsSharedTasks) tasks = OnlySharedWithMe(tasks);
        var columnOrder = _loadedColumns.Select(c => c.Id).ToList();
        _loadedCards = tasks
            .OrderBy(t => columnOrder.IndexOf(t.ColumnId)).ThenBy(t => t.Position)
            .Select(t => CardFor(t, board, today))
            .ToList();
        SetSearchOptions(board);
        ApplySearch();
        SyncSelection();
        if (ViewMode == ViewMode.Dashboard) await ShowDashboardAsync();
    }

    private Task RefreshTasksAsync() => LoadTasksAsync();

    private async Task RefreshUnreadAsync()
    {
        try
        {
            UnreadCount = await _notifications.GetUnreadCountAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // The bell keeps the count it had.
        }
    }

    /// <summary>The task's card: the one it had when the task is unchanged, a new one otherwise.</summary>
    private TaskCardViewModel CardFor(TaskItem task, BoardOption board, DateOnly today)
    {
        if (_cardCache.TryGetValue(task.Id, out var cached) && CollectionSync.SameData(cached.Task, task))
            return cached.Card;

        var column = _loadedColumns.FirstOrDefault(c => c.Id == task.ColumnId);
        var people = task.People.ToDictionary(p => p.UserId, p => p.Name);
        people[_currentUserId] = _userName;
        var assignee = task.AssignedToUserId is { } assigneeId && people.TryGetValue(assigneeId, out var assigneeName)
            ? _photos.Avatar(assigneeId, assigneeName, null)
            : null;
        var members = task.People
            .Where(p => !p.ViaBoard && p.UserId != task.AssignedToUserId)
            .Select(p => _photos.Avatar(p.UserId, p.Name, null))
            .ToList();
        var card = new TaskCardViewModel(
            task,
            column,
            BoardFor(task.BoardId)?.Name ?? string.Empty,
            task.LabelIds.Select(id => _loadedLabels.GetValueOrDefault(id)).OfType<Label>().ToList(),
            _loadedFields.Where(f => f.BoardId == task.BoardId).ToList(),
            assignee,
            members,
            people.TryGetValue(task.OwnerUserId, out var ownerName) ? _photos.Avatar(task.OwnerUserId, ownerName, null) : null,
            showColumnTag: board.IsAllBoards,
            today);
        _cardCache[task.Id] = (task, card);
        return card;
    }

    /// <summary>The switcher's entry of one board (null for the personal board).</summary>
    private BoardOption? BoardFor(Guid? boardId) => Boards.FirstOrDefault(b => !b.IsAllBoards && b.BoardId == boardId);

    /// <summary>
    /// Shows the loaded cards that pass the search and the filters, sorts them into their columns,
    /// and hands them to the list, the calendar and the timeline.
    /// </summary>
    private void ApplySearch()
    {
        Tasks = _loadedCards.Where(c => Passes(c, Search.Criteria, Search.CommentHits)).ToList();
        OnPropertyChanged(nameof(Tasks));
        FillColumns();
        ShowInViews();
    }

    /// <summary>
    /// One column view per loaded column, each holding its visible cards in board order. Where
    /// several boards meet (all boards, My Day, shared) only the columns with cards show.
    /// </summary>
    private void FillColumns()
    {
        var board = SelectedBoard;
        var editable = board is { IsAllBoards: false, IsOwner: true };
        var shown = _loadedColumns
            .Select(c => (Column: c, Cards: Tasks.Where(t => t.Task.ColumnId == c.Id).ToList()))
            .Where(c => board is { IsAllBoards: false } || c.Cards.Count > 0)
            .ToList();
        var existing = Columns.ToDictionary(c => c.Column.Id);
        var views = new List<BoardColumnViewModel>();
        for (var i = 0; i < shown.Count; i++)
        {
            var (column, cards) = shown[i];
            if (existing.TryGetValue(column.Id, out var view)) view.Update(column, cards);
            else view = new BoardColumnViewModel(column, cards) { Editor = this };
            view.CanAdd = BoardFor(column.BoardId)?.CanCreateTasks ?? false;
            view.CanEdit = editable;
            view.CanMoveLeft = editable && i > 0;
            view.CanMoveRight = editable && i < shown.Count - 1;
            views.Add(view);
        }
        Columns.SyncTo(views);
    }

    /// <summary>The tasks of My Day: due within the week and for me, outside done and notes columns.</summary>
    private List<TaskItem> OnlyMyDay(List<TaskItem> tasks, List<BoardColumn> columns, DateOnly today)
    {
        var aside = columns.Where(c => c.IsDone || c.IsNotes).Select(c => c.Id).ToHashSet();
        return tasks.Where(t => MyDay.Includes(t, _currentUserId, today) && !aside.Contains(t.ColumnId)).ToList();
    }

    /// <summary>The tasks on boards others shared with me.</summary>
    private List<TaskItem> OnlySharedWithMe(List<TaskItem> tasks)
    {
        var shared = Boards.Where(b => !b.IsAllBoards && b.IsShared).Select(b => b.BoardId).ToHashSet();
        return tasks.Where(t => t.BoardId is not null && shared.Contains(t.BoardId)).ToList();
    }

    /// <summary>
    /// The board's archived columns, as columns; with <paramref name="orNone"/> a failure to read
    /// them gives none rather than an error.
    /// </summary>
    private async Task<List<BoardColumn>> ArchivedColumnsAsync(BoardOption board, bool orNone)
    {
        try
        {
            return (await _boardService.GetArchivedColumnsAsync(board.BoardId))
                .Select(c => new BoardColumn { Id = c.Id, BoardId = board.BoardId, Name = c.Name, ArchivedAt = c.ArchivedAt })
                .ToList();
        }
        catch (Exception ex) when (orNone && ErrorReporter.IsUserFacing(ex))
        {
            return [];
        }
    }

    /// <summary>Draws the dashboard from the tasks LoadDashboardAsync read.</summary>
    private void RefreshDashboard()
    {
        if (SelectedBoard is not { } board) return;
        var stats = StatsCalculator.Compute(
            _dashboardTasks,
            _loadedColumns.Concat(_dashboardArchivedColumns).ToList(),
            _loadedLabels.Values,
            // Board names group the figures by board; without them they go by column.
            board.IsAllBoards ? _boardList.ToDictionary(b => b.Id, b => b.Name) : null!,
            _loadedFields,
            Today,
            _personalBoardName,
            Dashboard.IncludeArchived);
        Dashboard.Show(stats, board.IsAllBoards, null);
    }

    private Task ShowSheetAsync(SheetViewModel sheet) => _showSheet(sheet);

    // ─────────────────────────────────────────────── Boards and views ──────────

    /// <summary>The board picker: choose a board, or ask for a new one.</summary>
    [RelayCommand]
    private async Task ChooseBoardAsync()
    {
        var picker = new BoardPickerViewModel(Boards.ToList(), SelectedBoard!, BoardLimitText!);
        await ShowSheetAsync(picker);
        if (picker.Chosen is { } chosen)
            await SelectBoardAsync(chosen);
        else if (picker.CreateBoardRequested)
            await NewBoardAsync();
        else if (picker.ImportRequested)
            await ImportBoardAsync();
    }

    /// <summary>Imports a board from a file; the new board opens.</summary>
    private async Task ImportBoardAsync()
    {
        var import = new ImportBoardViewModel(_imports);
        await ShowSheetAsync(import);
        if (import.CreatedBoardId is { } boardId)
            await LoadBoardsAsync(boardId, false);
    }

    /// <summary>
    /// The selected board's settings: name and structure, people, automations, integrations and
    /// saving as a template; leaving, archiving or deleting it. Once the sheet closes the boards
    /// reload when anything changed (a board left, archived or deleted gives way to the personal one).
    /// </summary>
    [RelayCommand]
    private async Task OpenBoardSettingsAsync()
    {
        if (SelectedBoard is not { IsAllBoards: false } board) return;
        var others = Boards.Where(b => !b.IsAllBoards && b.IsOwner && b != board).ToList();
        var settings = new BoardSettingsViewModel(board, others, _boardQueries, _boardService, _peopleService, _currentUserId, _dialogService)
        {
            CanSaveAsTemplate = board.IsOwner,
        };
        if (board.BoardId is { } boardId)
        {
            settings.AutomationsRequested += async (_, _) => await OpenAutomationsAsync(boardId);
            settings.IntegrationsRequested += async (_, _) => await OpenIntegrationsAsync(boardId);
            settings.SaveTemplateRequested += async (_, _) => await SaveAsTemplateAsync(boardId, settings.DisplayName);
        }
        try
        {
            await settings.LoadAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            return;
        }
        await ShowSheetAsync(settings);

        if (settings.LeftBoard || settings.BoardArchived)
            await LoadBoardsAsync(null, false);
        else if (settings.Saved || settings.ColumnsMoved)
        {
            if (settings.Saved && !settings.IsCreatedBoard) _personalBoardName = settings.PersonalBoardName;
            await LoadBoardsAsync(board.BoardId, false);
        }
    }

    private async Task OpenAutomationsAsync(Guid boardId)
    {
        var automations = new AutomationsViewModel(boardId, _automations, _boardQueries, _peopleService, _dialogService);
        automations.LoadCommand.Execute(null);
        await ShowSheetAsync(automations);
    }

    private async Task OpenIntegrationsAsync(Guid boardId)
    {
        var integrations = new IntegrationsViewModel(boardId, _webhooks, _dialogService);
        integrations.LoadCommand.Execute(null);
        await ShowSheetAsync(integrations);
    }

    private async Task SaveAsTemplateAsync(Guid boardId, string boardName)
    {
        var template = new SaveTemplateViewModel(boardId, boardName, _templates, _companies);
        template.LoadCommand.Execute(null);
        await ShowSheetAsync(template);
        if (template.Saved)
            ShowNotice(L.T("Modelo \"{0}\" salvo. Ele aparece em \"Novo quadro\".", template.TemplateName));
    }

    /// <summary>
    /// The archive of the boards, columns and tasks (the top bar's button; the settings page opens
    /// it too). The boards reload when something came back or went for good.
    /// </summary>
    [RelayCommand]
    private async Task OpenArchiveAsync()
    {
        var owned = Boards.Where(b => !b.IsAllBoards && b.IsOwner).Select(b => b.BoardId).ToList();
        var archive = new ArchiveViewModel(_boardService, _taskService, _taskQueries, _dialogService,
            id => BoardFor(id)?.Name ?? string.Empty, owned);
        archive.LoadCommand.Execute(null);
        await ShowSheetAsync(archive);
        if (archive.Changed)
            await LoadBoardsAsync(SelectedBoard?.BoardId, SelectedBoard?.IsAllBoards ?? false);
    }

    /// <summary>Opens the archive without waiting for it to close.</summary>
    public void OpenArchive() => OpenArchiveCommand.Execute(null);

    [RelayCommand]
    private void SetViewMode(ViewMode mode) => ViewMode = mode;

    /// <summary>A tap on a card: in selection mode it picks or drops the card, otherwise it opens it.</summary>
    [RelayCommand]
    private void SelectTask(TaskCardViewModel card)
    {
        if (!HandleSelectionTap(card)) _ = OpenTaskAsync(card);
    }

    /// <summary>
    /// Opens a task: it becomes the current one, and its sheet shows over the board until it
    /// closes; the cards then load again with whatever changed there. A task the sheet cannot
    /// read (deleted elsewhere, say) closes it and says why.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task OpenTaskAsync(TaskCardViewModel card)
    {
        CurrentTask = card;
        var sheet = new TaskDetailViewModel(card, _taskService, _taskQueries, _boardQueries, _checklists, _comments,
            _attachments, _links, _peopleService, this, _photos, _currentUserId, _dialogService, Boards.ToList(), OpenLinkedTaskAsync, _apiClient);
        var load = sheet.LoadCommand.ExecuteAsync(null);
        var shown = ShowSheetAsync(sheet);
        try
        {
            await load;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            sheet.CancelCommand.Execute(null);
            await _dialogService.AlertAsync(ex.Message);
        }
        await shown;
        await LoadTasksAsync();
    }

    /// <summary>A task linked from an open sheet: its card here, or, on another board, the task read for it.</summary>
    private async Task OpenLinkedTaskAsync(Guid taskId)
    {
        var card = _loadedCards.FirstOrDefault(c => c.Task.Id == taskId);
        if (card is null)
        {
            TaskItem? task;
            try
            {
                task = await _taskQueries.GetTaskAsync(taskId);
            }
            catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
            {
                await _dialogService.AlertAsync(ex.Message);
                return;
            }
            if (task is null)
            {
                await _dialogService.AlertAsync(L.T("Tarefa não encontrada."));
                return;
            }
            card = CardFor(task, BoardFor(task.BoardId) ?? SelectedBoard!, Today);
        }
        await OpenTaskAsync(card);
    }

    /// <summary>A held card (the current task) enters selection with the card picked.</summary>
    [RelayCommand]
    private void ShowTaskProperties()
    {
        if (CurrentTask is { } card) SelectWith(card, fromHold: true);
    }

    // ─────────────────────────────────────────── Columns (IColumnEditor) ──────────

    /// <summary>
    /// Quick add: the title is read by QuickTaskParser, so "Pay rent tomorrow !high" gives the
    /// task "Pay rent", due tomorrow, with high priority; "#name" picks a label of the board.
    /// </summary>
    public async Task CreateTaskAsync(BoardColumnViewModel column, string title)
    {
        var labels = _loadedLabels.Values.Where(l => l.BoardId == column.Column.BoardId).ToList();
        var quick = QuickTaskParser.Parse(title, Today, labels);
        try
        {
            await _taskService.CreateAsync(new NewTask(
                quick.Title, column.Column.BoardId, column.Column.Id, quick.DueDate, quick.Priority, quick.LabelIds));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
            return;
        }
        await LoadTasksAsync();
    }

    /// <summary>
    /// Runs the column menu's change on a copy of the board's columns, saves them with the
    /// board's name and labels (fields stay as they are), and reloads the board.
    /// </summary>
    public async Task ChangeColumnAsync(BoardColumnViewModel column, Action<List<BoardColumn>, int> change)
    {
        if (SelectedBoard is not { IsAllBoards: false } board) return;
        var columns = _loadedColumns.Select(Copy).ToList();
        var index = columns.FindIndex(c => c.Id == column.Column.Id);
        if (index < 0) return;
        change(columns, index);
        try
        {
            await _boardService.SaveAsync(board.BoardId,
                new BoardSettings(board.IsPersonal ? null : board.Name, columns, [.. _loadedLabels.Values], null));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
        }
        await LoadBoardContentsAsync();
    }

    public async Task ArchiveColumnAsync(BoardColumnViewModel column)
    {
        if (!await _dialogService.ConfirmAsync(
                L.T("Arquivar a coluna \"{0}\" com as tarefas dela? Tudo continua em Arquivadas.", column.Column.Name),
                L.T("Arquivar"), true))
            return;
        try
        {
            await _boardService.ArchiveColumnAsync(column.Column.Id);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
        }
        await LoadBoardContentsAsync();
    }

    public async Task ArchiveCompletedAsync(BoardColumnViewModel column)
    {
        if (!await _dialogService.ConfirmAsync(
                L.T("Arquivar as tarefas concluídas da coluna \"{0}\"? Elas continuam em Arquivadas.", column.Column.Name),
                L.T("Arquivar")))
            return;
        try
        {
            await _taskService.ArchiveCompletedAsync(column.Column.Id);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            await _dialogService.AlertAsync(ex.Message);
        }
        await LoadTasksAsync();
    }

    private static BoardColumn Copy(BoardColumn column) =>
        JsonSerializer.Deserialize<BoardColumn>(JsonSerializer.Serialize(column, ApiJson.Options), ApiJson.Options)!;

    // ─────────────────────────────────────────────── Placing a card ──────────

    /// <summary>
    /// Moves the card at once to its new place: in <paramref name="columnId"/>, before the card of
    /// <paramref name="beforeId"/> (null for the column's end). False when the card is not loaded
    /// or already sits there.
    /// </summary>
    private bool PlaceLocally(Guid taskId, Guid columnId, Guid? beforeId)
    {
        var card = _loadedCards.FirstOrDefault(c => c.Task.Id == taskId);
        if (card is null || beforeId == taskId) return false;
        var next = _loadedCards.Skip(_loadedCards.IndexOf(card) + 1).FirstOrDefault(c => c.Task.ColumnId == columnId);
        if (card.Task.ColumnId == columnId && next?.Task.Id == beforeId) return false;

        _loadedCards.Remove(card);
        card.Task.ColumnId = columnId;
        var at = beforeId is { } before ? _loadedCards.FindIndex(c => c.Task.Id == before) : -1;
        if (at < 0)
        {
            // The column's end: after its last card, or, in an empty column, before the next column's cards.
            var last = _loadedCards.FindLastIndex(c => c.Task.ColumnId == columnId);
            var order = _loadedColumns.Select(c => c.Id).ToList();
            at = last >= 0 ? last + 1
                : _loadedCards.FindIndex(c => order.IndexOf(c.Task.ColumnId) > order.IndexOf(columnId)) is var later and >= 0 ? later
                : _loadedCards.Count;
        }
        _loadedCards.Insert(at, card);
        ApplySearch();
        return true;
    }

    /// <summary>Tells when the column now holds more tasks than its limit.</summary>
    private void WarnIfOverLimit(Guid columnId)
    {
        if (Columns.FirstOrDefault(c => c.Column.Id == columnId) is { IsOverLimit: true } column)
            ShowNotice(L.T("A coluna \"{0}\" passou do limite de {1} tarefas.", column.Column.Name, column.Column.MaxTasks!));
    }

    // ─────────────────────────────────────────── Task changes (ITaskActions) ──────────

    public Task<TaskCardViewModel?> MoveToColumnAsync(TaskCardViewModel card, Guid columnId) =>
        ChangeTaskAsync(card, () => _taskService.MoveToColumnAsync(card.Task.Id, columnId));

    public Task<TaskCardViewModel?> AssignAsync(TaskCardViewModel card, Guid? userId) =>
        ChangeTaskAsync(card, () => _taskService.AssignAsync(card.Task.Id, userId));

    public Task<TaskCardViewModel?> SetDueAsync(TaskCardViewModel card, DateOnly? dueDate)
    {
        var task = card.Task;
        return ChangeTaskAsync(card, () => _taskService.UpdateAsync(task.Id, new TaskChanges(
            task.Title, dueDate, task.Priority, task.BoardId, task.LabelIds, task.Version,
            task.Recurrence, task.Description, null, task.StartDate)));
    }

    /// <summary>Sends one change of a task, reloads the cards, and gives the task's new card.</summary>
    private async Task<TaskCardViewModel?> ChangeTaskAsync(TaskCardViewModel card, Func<Task> change)
    {
        await change();
        await LoadTasksAsync();
        return _loadedCards.FirstOrDefault(c => c.Task.Id == card.Task.Id);
    }

    // ─────────────────────────────────────────────── Offline and sync ──────────

    private static string OfflineMessage => L.T("Sem conexão com o servidor do Raltalix. Confira a internet e tente de novo.");

    private Avalonia.Threading.DispatcherTimer? _syncTimer;

    /// <summary>
    /// The server went away or came back, or a change was queued: the screen says when the server
    /// is down, a return sends the outbox, and while changes wait they are retried every
    /// <see cref="SyncRetryInterval"/>.
    /// </summary>
    private void OnConnectionChanged()
    {
        if (_status.IsOffline) Error = OfflineMessage;
        else if (Error == OfflineMessage) Error = null;
        if (_sync.PendingCount > 0 && _syncTimer is null)
        {
            _syncTimer = new() { Interval = SyncRetryInterval };
            _syncTimer.Tick += (_, _) => _ = SyncAsync();
            _syncTimer.Start();
        }
        if (!_status.IsOffline) _ = SyncAsync();
    }

    /// <summary>
    /// Sends the outbox in order; once it went through, the board shows the server's tasks again,
    /// and the changes the server refused are told.
    /// </summary>
    public async Task SyncAsync()
    {
        var refused = await _sync.TrySyncAsync();
        if (_sync.PendingCount == 0)
        {
            _syncTimer?.Stop();
            _syncTimer = null;
        }
        if (refused is null) return;
        await LoadTasksAsync();
        if (refused.Count > 0)
            await _dialogService.AlertAsync(L.T("O servidor recusou mudanças feitas sem conexão:"),
                string.Join("\n", refused.Select(r => "• " + r)));
    }
}
