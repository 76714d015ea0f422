using Raltalix.Core.Enums;

namespace Raltalix.Core.Services;

/// <summary>
/// What creating a task takes: its title and column (a null board is the personal board), and
/// what else the quick-add line or the form already knew.
/// </summary>
public record NewTask(
    string Title,
    Guid? BoardId,
    Guid ColumnId,
    DateOnly? DueDate = null,
    TaskPriority? Priority = null,
    IReadOnlyList<Guid>? LabelIds = null,
    string? Description = null,
    Guid? ParentTaskId = null,
    DateOnly? StartDate = null);

/// <summary>How often a task comes back once completed: every Interval days, weeks, months or years.</summary>
public record TaskRecurrence(RecurrenceFrequency Frequency, int Interval);
