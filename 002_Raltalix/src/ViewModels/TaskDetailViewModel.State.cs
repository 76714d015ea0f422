/*
 * The task sheet's state: the services it works over, the task's card and the editors copied from
 * it, and the lists the loads fill (the board's columns and labels, the checklist, the people, the
 * links, the pinned comments and the conversation's feed). After a change the sheet reads the task
 * again and builds its card itself, so it follows a task on any board; the main screen reloads its
 * cards when the sheet closes. While the editors are being copied from the card, their change
 * handlers send nothing.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;
using Raltalix.Services.Offline;

namespace Raltalix.ViewModels;

public partial class TaskDetailViewModel : SheetViewModel
{
    private readonly ITaskService _tasks;
    /// <summary>The task and its history.</summary>
    private readonly ITaskQueries _queries;
    private readonly ICommentService _comments;
    private readonly HttpAttachmentService _attachments;
    private readonly UserPhotos _photos;
    /// <summary>Who is signed in.</summary>
    private readonly Guid _userId;
    private readonly IDialogService _dialogs;
    /// <summary>The boards' columns and labels as last read (the offline cache).</summary>
    private readonly StoredBoards _storedBoards;
    /// <summary>The task's conversation as last read, and the drafts (the offline cache); null keeps none.</summary>
    private readonly OfflineCache? _cache;
    private readonly IBoardQueries _boardQueries;
    private readonly IChecklistService _checklists;
    private readonly ITaskLinkService _links;
    private readonly ITaskActions _actions;
    private readonly IReadOnlyList<BoardOption> _boards;
    private readonly Func<Guid, Task> _openTask;

    /// <summary>Comments shown before the server confirmed them, newest first.</summary>
    private readonly List<CommentItemViewModel> _sending = [];
    private readonly Dictionary<Guid, Task<Bitmap?>> _images = [];
    private CancellationTokenSource? _transfer;
    private readonly Dictionary<Guid, HistoryItemViewModel> _historyItems = [];
    /// <summary>Who else is typing, and until when it shows.</summary>
    private readonly Dictionary<Guid, DateTime> _typing = [];
    private DateTime _toldTyping;
    private List<Label> _boardLabels = [];
    private IReadOnlyList<BoardField> _fields;
    /// <summary>While true the editors are being copied from the card, and their handlers send nothing.</summary>
    private bool _syncing;

    public TaskDetailViewModel(
        TaskCardViewModel card,
        ITaskService tasks,
        ITaskQueries queries,
        IBoardQueries boardQueries,
        IChecklistService checklists,
        ICommentService comments,
        HttpAttachmentService attachments,
        ITaskLinkService links,
        IPeopleService people,
        ITaskActions actions,
        UserPhotos photos,
        Guid userId,
        IDialogService dialogs,
        IReadOnlyList<BoardOption> boards,
        Func<Guid, Task> openTask,
        OfflineCache? cache = null)
    {
        _card = card;
        _cache = cache;
        _storedBoards = new StoredBoards(cache);
        _tasks = tasks;
        _queries = queries;
        _boardQueries = boardQueries;
        _checklists = checklists;
        _comments = comments;
        _attachments = attachments;
        _links = links;
        _actions = actions;
        _photos = photos;
        _userId = userId;
        _dialogs = dialogs;
        _boards = boards;
        _openTask = openTask;
        _fields = card.BoardFields;
        PeopleEditor = PeopleEditorViewModel.ForTask(people, dialogs, photos, userId, card.Task.Id);
        PeopleEditor.Changed += (_, _) => { ShowTaskPeople(); _ = ReloadAfterPeopleAsync(); };
        SyncFields();
    }

    public override string Title => Card.Title;
    public override bool IsWide => true;

    /// <summary>The task shown; a change gives a new card.</summary>
    [ObservableProperty] private TaskCardViewModel _card;

    public Guid? TaskId => Card.Task.Id;
    /// <summary>The badge: the first eight characters of the task's id.</summary>
    public string TaskBadge => "#" + Card.Task.Id.ToString()[..8];
    public bool IsTaskOwner => Card.Task.OwnerUserId == _userId;
    public bool IsArchived => Card.IsArchived;
    public bool IsActive => !Card.IsArchived;
    public bool IsDone => Card.IsDone;
    public bool CanComplete => !Card.IsDone && !Card.IsArchived;
    public bool CanReopen => Card.IsDone && !Card.IsArchived;
    public string StatusText => Card.IsArchived ? L.T("Arquivada")
        : Card.IsDone ? L.T("Concluída em {0}", Card.CompletedOn is { } on ? L.ShortDate(on) : string.Empty)
        : Card.ColumnName;
    public bool IsHighPriority => Card.Task.Priority == TaskPriority.High;
    public bool IsMediumPriority => Card.Task.Priority == TaskPriority.Medium;
    public bool IsLowPriority => Card.Task.Priority == TaskPriority.Low;

    /// <summary>Why the last change of the task was refused; null after one that worked.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] private string? _error;
    public bool HasError => Error is not null;

    // ── Editors ──
    [ObservableProperty] private string _workingTitle = string.Empty;
    [ObservableProperty] private BoardColumn? _selectedColumn;
    [ObservableProperty] private DateTime? _completedDate;
    [ObservableProperty] private DateTime? _dueDate;
    [ObservableProperty] private DateTime? _startDate;
    [ObservableProperty] private RepeatOption? _selectedRepeat;
    [ObservableProperty] private decimal? _repeatInterval;
    [ObservableProperty] private string _descriptionText = string.Empty;
    [ObservableProperty] private bool _isEditingDescription;
    [ObservableProperty] private string _descriptionDraft = string.Empty;
    [ObservableProperty] private bool _isEditingFields;
    [ObservableProperty] private AssigneeOption? _selectedAssignee;
    [ObservableProperty] private BoardOption? _selectedMoveBoard;
    [ObservableProperty] private BoardColumn? _selectedMoveColumn;
    [ObservableProperty] private TaskCardViewModel? _selectedParent;
    [ObservableProperty] private TaskCardViewModel? _selectedBlocker;
    [ObservableProperty] private string _newSubtask = string.Empty;
    [ObservableProperty] private string _newChecklistItem = string.Empty;
    [ObservableProperty] private bool _showHistory;

    public static IReadOnlyList<RepeatOption> RepeatOptions { get; } =
    [
        new(L.T("Não repete"), null),
        new(L.T("Todo dia"), RecurrenceFrequency.Daily),
        new(L.T("Dias úteis"), RecurrenceFrequency.Weekdays),
        new(L.T("Toda semana"), RecurrenceFrequency.Weekly),
        new(L.T("Todo mês"), RecurrenceFrequency.Monthly),
        new(L.T("Todo ano"), RecurrenceFrequency.Yearly),
    ];

    /// <summary>The boards the task can move to, for their columns (not the personal board's own id).</summary>
    public IReadOnlyList<BoardOption> MoveBoards =>
        _boards.Where(b => !b.IsAllBoards && b.CanCreateTasks && b.BoardId != Card.Task.BoardId).ToList();

    // ── Lists ──
    public ObservableCollection<BoardColumn> Columns { get; } = [];
    public ObservableCollection<BoardColumn> MoveColumns { get; } = [];
    public ObservableCollection<LabelToggle> LabelToggles { get; } = [];
    public bool HasLabels => LabelToggles.Count > 0;
    public ObservableCollection<FieldEditor> FieldEditors { get; } = [];
    public bool HasBoardFields => _fields.Count > 0;
    /// <summary>Each field's name and value as text, for the fields while they are not being edited.</summary>
    public IReadOnlyList<string> FieldTexts => _fields
        .Select(f => $"{f.Name}: {(Card.Task.FieldValues.GetValueOrDefault(f.Id) is { Length: > 0 } v ? FieldValues.Display(f, v) : "—")}")
        .ToList();
    public ObservableCollection<AssigneeOption> Assignees { get; } = [];
    public ObservableCollection<ChecklistItemViewModel> Checklist { get; } = [];
    public string ChecklistHeader => L.T("Checklist ({0}/{1})", Checklist.Count(i => i.IsDone), Checklist.Count);
    public PeopleEditorViewModel PeopleEditor { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasParent))] private LinkedTask? _parent;
    public bool HasParent => Parent is not null;
    public ObservableCollection<LinkedTask> Subtasks { get; } = [];
    public ObservableCollection<LinkedTask> BlockedBy { get; } = [];
    public ObservableCollection<LinkedTask> Blocking { get; } = [];
    /// <summary>The board's other open tasks, to pick a parent or a blocker from.</summary>
    public ObservableCollection<TaskCardViewModel> LinkCandidates { get; } = [];

    // ── Conversation ──
    [ObservableProperty] private string _newComment = string.Empty;
    public ObservableCollection<CommentItemViewModel> Comments { get; } = [];
    public ObservableCollection<ActivityLogEntry> History { get; } = [];
    public ObservableCollection<CommentItemViewModel> PinnedComments { get; } = [];
    public bool HasPinned => PinnedComments.Count > 0;
    /// <summary>The comments, and with ShowHistory the other history entries, newest first.</summary>
    public ObservableCollection<object> Feed { get; } = [];
    public ObservableCollection<AttachmentItemViewModel> Attachments { get; } = [];

    [ObservableProperty] private bool _hasOlderComments;
    [ObservableProperty] private string? _commentError;
    [ObservableProperty] private bool _isSending;
    [ObservableProperty] private bool _draftRestored;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsReplying), nameof(ReplyingToText))]
    private CommentItemViewModel? _replyingTo;
    public bool IsReplying => ReplyingTo is not null;
    public string ReplyingToText => ReplyingTo is { } item ? L.T("Respondendo a {0}", item.AuthorName) : string.Empty;
    [ObservableProperty] private AssigneeOption? _composerAssignee;
    [ObservableProperty] private DateTime? _composerDue;
    [ObservableProperty] private BoardColumn? _composerColumn;
    public string? TypingText => _typing.Count == 0 ? null : L.T("Alguém está escrevendo…");

    // ── Files ──
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MaxAttachmentText))] private AttachmentLimit? _attachmentLimit;
    [ObservableProperty] private string? _attachmentError;
    [ObservableProperty] private string? _transferStatus;
    [ObservableProperty] private bool _isTransferring;

    private ICommentService CommentService => _comments;

    partial void OnCardChanged(TaskCardViewModel value)
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsTaskOwner));
        OnPropertyChanged(nameof(IsArchived));
        OnPropertyChanged(nameof(IsActive));
        OnPropertyChanged(nameof(IsDone));
        OnPropertyChanged(nameof(CanComplete));
        OnPropertyChanged(nameof(CanReopen));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(IsHighPriority));
        OnPropertyChanged(nameof(IsMediumPriority));
        OnPropertyChanged(nameof(IsLowPriority));
        OnPropertyChanged(nameof(CanComposeActions));
        OnPropertyChanged(nameof(CanAttachToComment));
        OnPropertyChanged(nameof(MoveBoards));
        OnPropertyChanged(nameof(FieldTexts));
        OnPropertyChanged(nameof(HasBoardFields));
        SyncFields();
    }

    /// <summary>Copies the card into the editors.</summary>
    private void SyncFields()
    {
        var task = Card.Task;
        _syncing = true;
        try
        {
            WorkingTitle = task.Title;
            DescriptionText = task.Description ?? string.Empty;
            DueDate = task.DueDate?.ToDateTime(TimeOnly.MinValue);
            StartDate = task.StartDate?.ToDateTime(TimeOnly.MinValue);
            CompletedDate = Card.CompletedOn?.ToDateTime(TimeOnly.MinValue);
            SelectedRepeat = RepeatOptions.First(o => o.Frequency == task.RecurrenceFrequency);
            RepeatInterval = task.RecurrenceInterval;
            foreach (var toggle in LabelToggles) toggle.IsSelected = task.LabelIds.Contains(toggle.Label.Id);
            ShowFieldEditors();
        }
        finally { _syncing = false; }
        SyncSelectedColumn();
        SyncSelectedAssignee();
    }

    private void SyncSelectedColumn()
    {
        _syncing = true;
        try { SelectedColumn = Columns.FirstOrDefault(c => c.Id == Card.Task.ColumnId); }
        finally { _syncing = false; }
    }

    private void SyncSelectedAssignee()
    {
        _syncing = true;
        try { SelectedAssignee = Assignees.FirstOrDefault(a => a.UserId == Card.Task.AssignedToUserId); }
        finally { _syncing = false; }
    }

    private void ShowFieldEditors()
    {
        var people = PeopleEditor.People.Select(p => new PersonChoice(p.Person.UserId, p.Person.Name)).ToList();
        FieldEditors.Clear();
        foreach (var field in _fields)
            FieldEditors.Add(FieldEditor.Create(field, Card.Task.FieldValues.GetValueOrDefault(field.Id), people));
    }

    // ── Loads ──

    private TaskScope BoardScope => TaskScope.Board(Card.Task.BoardId);

    private async Task LoadColumnsAsync()
    {
        var scope = BoardScope;
        var columns = _boardQueries.GetColumnsAsync(scope);
        var candidates = _queries.GetTasksAsync(scope, TaskListFilter.Active, DateOnly.FromDateTime(DateTime.Now));
        await Task.WhenAll(columns, candidates);
        ShowColumns(columns.Result);
        LinkCandidates.Clear();
        foreach (var task in candidates.Result.Where(t => t.Id != Card.Task.Id)) LinkCandidates.Add(BuildCard(task));
    }

    private void ShowColumns(List<BoardColumn> columns)
    {
        Columns.Clear();
        foreach (var column in columns.OrderBy(c => c.Position)) Columns.Add(column);
        SyncSelectedColumn();
    }

    private async Task LoadBoardLabelsAsync()
    {
        var labels = _boardQueries.GetLabelsAsync(BoardScope);
        var fields = _boardQueries.GetFieldsAsync(BoardScope);
        await Task.WhenAll(labels, fields);
        _fields = fields.Result;
        ShowBoardLabels(labels.Result);
        _syncing = true;
        try { ShowFieldEditors(); }
        finally { _syncing = false; }
        OnPropertyChanged(nameof(HasBoardFields));
        OnPropertyChanged(nameof(FieldTexts));
    }

    private void ShowBoardLabels(List<Label> labels)
    {
        _boardLabels = labels;
        LabelToggles.Clear();
        foreach (var label in labels)
            LabelToggles.Add(new LabelToggle(label) { IsSelected = Card.Task.LabelIds.Contains(label.Id) });
        OnPropertyChanged(nameof(HasLabels));
    }

    private async Task LoadChecklistAsync() => ShowChecklist(await _checklists.GetAsync(Card.Task.Id));

    private void ShowChecklist(List<ChecklistItem> items)
    {
        var existing = Checklist.ToDictionary(i => i.Item.Id);
        var shown = items.OrderBy(i => i.Position).Select(item =>
        {
            if (!existing.TryGetValue(item.Id, out var view)) return new ChecklistItemViewModel(item);
            view.Update(item);
            return view;
        }).ToList();
        Checklist.SyncTo(shown);
        OnPropertyChanged(nameof(ChecklistHeader));
    }

    private async Task LoadPeopleAsync()
    {
        await PeopleEditor.LoadAsync();
        ShowTaskPeople();
    }

    /// <summary>The assignee picker: nobody, then everyone who can see the task.</summary>
    private void ShowTaskPeople()
    {
        Assignees.Clear();
        Assignees.Add(new AssigneeOption(null, L.T("Ninguém"), null));
        foreach (var person in PeopleEditor.People)
            Assignees.Add(new AssigneeOption(person.Person.UserId, person.Person.Name, person.Avatar));
        SyncSelectedAssignee();
        _syncing = true;
        try { ShowFieldEditors(); }
        finally { _syncing = false; }
    }

    /// <summary>Someone was added or removed: the card shows who is on the task.</summary>
    private async Task ReloadAfterPeopleAsync()
    {
        try { await RefreshCardAsync(); }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { Error = ex.Message; }
    }

    private async Task LoadLinksAsync() => ShowLinks(await _links.GetAsync(Card.Task.Id));

    private void ShowLinks(TaskLinks links)
    {
        Parent = links.Parent;
        Fill(Subtasks, links.Subtasks);
        Fill(BlockedBy, links.BlockedBy);
        Fill(Blocking, links.Blocking);

        static void Fill(ObservableCollection<LinkedTask> target, List<LinkedTask> items)
        {
            target.Clear();
            foreach (var item in items) target.Add(item);
        }
    }

    private async Task LoadPinnedAsync()
    {
        var pinned = await _comments.GetPinnedAsync(Card.Task.Id);
        PinnedComments.Clear();
        foreach (var comment in pinned) PinnedComments.Add(ToItem(comment));
        OnPropertyChanged(nameof(HasPinned));
    }

    /// <summary>
    /// Puts back the comment and description being written when the sheet last closed; the drafts
    /// live in the offline cache, and ShowCached puts them back.
    /// </summary>
    private void RestoreDrafts()
    {
        var id = Card.Task.Id;
        if (NewComment.Length == 0 && _cache?.Draft("comment", id) is { } comment)
        {
            NewComment = comment;
            DraftRestored = true;
        }
        if (_cache?.Draft("description", id) is { } description)
        {
            DescriptionDraft = description;
            IsEditingDescription = true;
        }
    }

    /// <summary>
    /// The feed in one list: the comments in their order (those sending first), and with ShowHistory
    /// the history entries that are no comment, each at its time. Replies find the comment they
    /// answer here.
    /// </summary>
    private void RebuildFeed()
    {
        var byId = Comments.GroupBy(c => c.Comment.Id).ToDictionary(g => g.Key, g => g.First());
        foreach (var item in Comments)
            item.ReplyTo = item.Comment.ReplyToId is { } replyTo ? byId.GetValueOrDefault(replyTo) : null;

        var entries = Comments.Select(c => (When: c.IsSending ? DateTime.MaxValue : c.Comment.CreatedAt, Item: (object)c));
        if (ShowHistory)
            entries = entries.Concat(History
                .Where(e => !ShownAsComments.Contains(e.EventType))
                .Select(e => (When: e.CreatedAt, Item: (object)HistoryItem(e))));
        Feed.SyncTo(entries.OrderByDescending(e => e.When).Select(e => e.Item).ToList());
    }

    private HistoryItemViewModel HistoryItem(ActivityLogEntry entry)
    {
        if (!_historyItems.TryGetValue(entry.Id, out var item))
            _historyItems[entry.Id] = item = new HistoryItemViewModel(entry);
        return item;
    }

    /// <summary>Someone's comment arrived, so they no longer show as typing.</summary>
    private void StopTyping(Guid userId)
    {
        if (_typing.Remove(userId)) OnPropertyChanged(nameof(TypingText));
    }

    /// <summary>Tells the others this person is typing, at most once every TypingEvery.</summary>
    private void TellTyping()
    {
        if (DateTime.UtcNow - _toldTyping < TypingEvery) return;
        _toldTyping = DateTime.UtcNow;
        _ = TellTypingAsync();

        async Task TellTypingAsync()
        {
            try { await _comments.TypingAsync(Card.Task.Id); }
            catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { }
        }
    }

    /// <summary>
    /// "@Name" of someone on the task becomes the mention token @[Name](id), which the server reads
    /// to notify them; longer names go first, so "@Ana Paula" is not taken for "@Ana".
    /// </summary>
    private string WithMentionTokens(string body)
    {
        foreach (var person in PeopleEditor.People.Select(p => p.Person).OrderByDescending(p => p.Name.Length))
            body = Regex.Replace(body, "(?<![\\[\\w])@" + Regex.Escape(person.Name) + "(?![\\w\\]])",
                "@[" + person.Name + "](" + person.UserId + ")");
        return body;
    }

    /// <summary>A change the main screen made (the composer's): the card it gives back, or the task read again.</summary>
    private async Task ApplyAsync(Task<TaskCardViewModel?> change)
    {
        if (await change is { } card && card.Task.Id == Card.Task.Id) Card = card;
        else await RefreshCardAsync();
        await LoadHistoryAsync();
    }

    /// <summary>
    /// Reads the task again and shows it; a move to another board brings that board's columns,
    /// labels and fields. A task gone (deleted) closes the sheet.
    /// </summary>
    private async Task RefreshCardAsync()
    {
        var task = await _queries.GetTaskAsync(Card.Task.Id);
        if (task is null)
        {
            Close();
            return;
        }
        var movedBoard = task.BoardId != Card.Task.BoardId;
        var old = Card;
        Card = BuildCard(task);
        if (movedBoard)
        {
            await Task.WhenAll(LoadColumnsAsync(), LoadBoardLabelsAsync());
            Card = BuildCard(task);
        }
        if (old.Column?.Id != task.ColumnId) SyncSelectedColumn();
    }

    private TaskCardViewModel BuildCard(TaskItem task)
    {
        var names = PeopleEditor.People.ToDictionary(p => p.Person.UserId, p => p.Person.Name);
        foreach (var person in task.People) names[person.UserId] = person.Name;
        if (Card.Owner is { } owner) names.TryAdd(Card.Task.OwnerUserId, owner.Name);
        if (Card.Assignee is { } assignee && Card.Task.AssignedToUserId is { } assigneeId) names.TryAdd(assigneeId, assignee.Name);
        AvatarViewModel? Avatar(Guid? id) => id is { } userId && names.TryGetValue(userId, out var name) ? _photos.Avatar(userId, name, null) : null;

        var board = _boards.FirstOrDefault(b => !b.IsAllBoards && b.BoardId == task.BoardId);
        return new TaskCardViewModel(
            task,
            Columns.FirstOrDefault(c => c.Id == task.ColumnId) ?? (Card.Column?.Id == task.ColumnId ? Card.Column : null),
            board?.Name ?? Card.BoardName,
            task.LabelIds.Select(id => _boardLabels.FirstOrDefault(l => l.Id == id) ?? Card.Labels.FirstOrDefault(l => l.Id == id))
                .OfType<Label>().ToList(),
            _fields,
            Avatar(task.AssignedToUserId),
            task.People.Where(p => !p.ViaBoard && p.UserId != task.AssignedToUserId).Select(p => _photos.Avatar(p.UserId, p.Name, null)).ToList(),
            Avatar(task.OwnerUserId),
            Card.ShowColumnTag,
            DateOnly.FromDateTime(DateTime.Now));
    }

    /// <summary>The columns and labels of the card's board as last read, from the offline cache.</summary>
    private sealed class StoredBoards(OfflineCache? cache)
    {
        public List<BoardColumn>? CachedColumns(TaskCardViewModel card) => cache?.Columns(TaskScope.Board(card.Task.BoardId));
        public List<Label>? CachedLabels(TaskCardViewModel card) => cache?.Labels(TaskScope.Board(card.Task.BoardId));
    }
}
