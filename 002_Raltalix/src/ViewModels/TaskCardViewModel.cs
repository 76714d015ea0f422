/*
 * One task as its card shows it, on the board and in the other views: the task itself, where it
 * sits (column, board), its labels and the board's fields, the people on it, and every badge the
 * card draws (priority, checklist and subtask progress, blockers, due date, repetition, last
 * change). Everything is worked out once, from the values given; a changed task gets a new card.
 * Only the selection and the draft mark change afterwards.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

public partial class TaskCardViewModel : ObservableObject
{
    /// <summary>At most this many member avatars show; the rest count in MoreMembersLabel.</summary>
    private const int ShownMembers = 3;

    [ObservableProperty] private bool _isSelected;

    /// <summary>A comment or description started on this device and not sent yet.</summary>
    [ObservableProperty] private bool _hasDraft;

    public TaskCardViewModel(
        TaskItem task,
        BoardColumn? column,
        string boardName,
        IReadOnlyList<Label> labels,
        IReadOnlyList<BoardField> boardFields,
        AvatarViewModel? assignee,
        IReadOnlyList<AvatarViewModel> members,
        AvatarViewModel? owner,
        bool showColumnTag,
        DateOnly today)
    {
        Task = task;
        Column = column;
        BoardName = boardName;
        Labels = labels;
        BoardFields = boardFields;
        Fields = boardFields.Where(f => f.ShowOnCard).Select(f => FieldChip.Of(f, task)).OfType<FieldChip>().ToList();
        Assignee = assignee;
        AllMembers = members;
        Owner = owner;
        ShowColumnTag = showColumnTag;
        IsDone = task.CompletedAt is not null || column is { IsDone: true };
        IsOverdue = !IsDone && column is not { IsNotes: true } && task.DueDate < today;
        SearchText = TaskSearch.Normalize(string.Join(' ',
            new[] { task.Title, task.Description ?? string.Empty }.Concat(labels.Select(l => l.Name))));
    }

    public TaskItem Task { get; }
    public string Title => Task.Title;
    public BoardColumn? Column { get; }

    // ── Where the task sits ──
    public string ColumnName => Column?.Name ?? string.Empty;
    public int ColumnPosition => Column?.Position ?? 0;
    public string BoardName { get; }
    /// <summary>The column's colour, behind the column tag.</summary>
    public string? ColColor => Column?.Color;
    /// <summary>Dark text on a light column colour, white on a dark one.</summary>
    public string ColTextColor => IsLight(ColColor) ? "#1F2328" : "#FFFFFF";
    /// <summary>The column tag shows where cards of several boards or columns meet.</summary>
    public bool ShowColumnTag { get; }

    // ── State ──
    public bool IsArchived => Task.DeletedAt is not null;
    public bool IsDone { get; }
    public bool IsCompleted => IsDone;
    public bool IsOverdue { get; }
    public DateOnly? CompletedOn => Task.CompletedAt is { } at ? DateOnly.FromDateTime(at.ToLocalTime()) : null;

    // ── Labels and fields ──
    public IReadOnlyList<Label> Labels { get; }
    public bool HasLabels => Labels.Count > 0;
    /// <summary>The fields of the task's board, shown on the card or not.</summary>
    public IReadOnlyList<BoardField> BoardFields { get; }
    /// <summary>The values of the fields shown on cards.</summary>
    public IReadOnlyList<FieldChip> Fields { get; }
    public bool HasFields => Fields.Count > 0;

    // ── Priority ──
    public bool HasPriority => true;
    public bool IsHighPriority => Task.Priority == TaskPriority.High;
    public bool IsMediumPriority => Task.Priority == TaskPriority.Medium;
    public bool IsLowPriority => Task.Priority == TaskPriority.Low;
    public string PriorityLabel => Task.Priority switch
    {
        TaskPriority.High => L.T("Alta"),
        TaskPriority.Low => L.T("Baixa"),
        _ => L.T("Média"),
    };

    // ── People ──
    public AvatarViewModel? Assignee { get; }
    public bool HasAssignee => Assignee is not null;
    public string? AssigneeName => Assignee?.Name;
    /// <summary>The people the task itself is shared with, besides whoever it is assigned to.</summary>
    private IReadOnlyList<AvatarViewModel> AllMembers { get; }
    public IReadOnlyList<AvatarViewModel> Members => AllMembers.Take(ShownMembers).ToList();
    public bool HasMembers => AllMembers.Count > 0;
    public bool HasMoreMembers => AllMembers.Count > ShownMembers;
    public string MoreMembersLabel => "+" + (AllMembers.Count - ShownMembers).ToString(CultureInfo.CurrentCulture);
    /// <summary>Everyone with access to the task besides its owner, board members included.</summary>
    public int PeopleCount => Task.People.Count;
    /// <summary>Whoever made the task; null when their name is not known here.</summary>
    public AvatarViewModel? Owner { get; }
    public bool HasOwner => Owner is not null;
    public string? OwnerName => Owner?.Name;
    public bool HasNoAssignees => !HasAssignee && !HasMembers;

    // ── Badges ──
    public bool HasDescription => !string.IsNullOrWhiteSpace(Task.Description);
    public bool HasChecklist => Task.ChecklistTotal > 0;
    public bool IsChecklistComplete => HasChecklist && Task.ChecklistDone == Task.ChecklistTotal;
    public string ChecklistText => $"{Task.ChecklistDone}/{Task.ChecklistTotal}";
    public bool HasSubtasks => Task.SubtaskTotal > 0;
    public bool AreSubtasksComplete => HasSubtasks && Task.SubtaskDone == Task.SubtaskTotal;
    public string SubtaskText => $"{Task.SubtaskDone}/{Task.SubtaskTotal}";
    public bool IsBlocked => Task.OpenBlockers > 0;
    public string BlockedReason => Task.OpenBlockers == 1
        ? L.T("Bloqueada por uma tarefa em aberto")
        : L.T("Bloqueada por {0} tarefas em aberto", Task.OpenBlockers);
    public bool HasDueDate => Task.DueDate is not null;
    public string DueDateLabel => Task.DueDate is { } due ? L.ShortDate(due) : string.Empty;
    public bool IsRecurring => Task.Recurrence is not null;
    public string? RecurrenceLabel => Task.Recurrence is not { } repeat ? null
        : repeat.Interval > 1
            ? repeat.Frequency switch
            {
                RecurrenceFrequency.Weekly => L.T("Repete a cada {0} semanas", repeat.Interval),
                RecurrenceFrequency.Monthly => L.T("Repete a cada {0} meses", repeat.Interval),
                RecurrenceFrequency.Yearly => L.T("Repete a cada {0} anos", repeat.Interval),
                _ => L.T("Repete a cada {0} dias", repeat.Interval),
            }
            : repeat.Frequency switch
            {
                RecurrenceFrequency.Weekdays => L.T("Repete nos dias úteis"),
                RecurrenceFrequency.Weekly => L.T("Repete toda semana"),
                RecurrenceFrequency.Monthly => L.T("Repete todo mês"),
                RecurrenceFrequency.Yearly => L.T("Repete todo ano"),
                _ => L.T("Repete todo dia"),
            };
    public bool HasLastActivity => Task.UpdatedAt != default;
    public string LastActivityLabel => NotificationItemViewModel.Relative(Task.UpdatedAt);
    public string LastActivityTooltip => L.T("Última alteração: {0}", L.ShortDateTime(Task.UpdatedAt.ToLocalTime()));
    public string Tooltip => HasDueDate ? $"{Task.Title} · {DueDateLabel}" : Task.Title;

    // ── Search and list ──
    /// <summary>Title, description and label names, normalized as TaskSearch compares them.</summary>
    public string SearchText { get; }
    /// <summary>The list view's extra cells, in the order of its extra columns.</summary>
    [ObservableProperty] private List<ListCell> _extraCells = [];

    /// <summary>Relative luminance above one half reads as a light colour; none or unreadable counts as dark.</summary>
    private static bool IsLight(string? hex)
    {
        if (hex is not { Length: 7 } || hex[0] != '#'
            || !int.TryParse(hex.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
            return false;
        double r = (rgb >> 16) & 0xFF, g = (rgb >> 8) & 0xFF, b = rgb & 0xFF;
        return (0.299 * r + 0.587 * g + 0.114 * b) / 255 > 0.5;
    }
}
