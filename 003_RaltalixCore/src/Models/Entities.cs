/*
 * Defines the task entity and a compact record for related tasks. TaskItem holds stored columns,
 * including recurrence kept as separate frequency, interval and anchor values, plus
 * population-only lists and counts that are not stored. Its Recurrence property builds a new
 * TaskRecurrence on each read from frequency and interval.
 */
namespace Raltalix.Core.Models;

using Raltalix.Core.Enums;
using Raltalix.Core.Services;

// ============================================================================================
// Tasks
// ============================================================================================

public class TaskItem
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    public Guid? BoardId { get; set; }
    public Guid ColumnId { get; set; }
    public Guid? AssignedToUserId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateOnly? DueDate { get; set; }
    public DateOnly? StartDate { get; set; }
    public Guid? ParentTaskId { get; set; }
    public TaskPriority Priority { get; set; } = TaskPriority.Medium;
    public DateTime? CompletedAt { get; set; }
    public int Position { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public long Version { get; set; }
    public DateTime? DeletedAt { get; set; }

    // Recurrence
    public RecurrenceFrequency? RecurrenceFrequency { get; set; }
    /// <summary>
    /// Defaults to 1 and only counts when a frequency is set; with no frequency, Recurrence is null
    /// whatever this holds.
    /// </summary>
    public int RecurrenceInterval { get; set; } = 1;
    /// <summary>
    /// The computed Recurrence leaves this out, so code reading Recurrence alone never sees the
    /// anchor.
    /// </summary>
    public DateOnly? RecurrenceAnchor { get; set; }

    // Computed recurrence from individual columns
    public TaskRecurrence? Recurrence => RecurrenceFrequency is { } f
        ? new TaskRecurrence(f, RecurrenceInterval) : null;

    // Population (not stored)
    public List<Guid> LabelIds { get; set; } = [];
    public Dictionary<Guid, string?> FieldValues { get; set; } = [];
    public int ChecklistTotal { get; set; }
    public int ChecklistDone { get; set; }
    public int SubtaskTotal { get; set; }
    public int SubtaskDone { get; set; }
    public int OpenBlockers { get; set; }
    public List<Guid> BlockedByIds { get; set; } = [];
    public List<PersonSummary> People { get; set; } = [];
}

/// <summary>
/// Carries display fields of a related task, such as column name and color, instead of a full
/// TaskItem.
/// </summary>
public record LinkedTask(Guid Id, string Title, string ColumnName, string ColumnColor, bool IsDone, DateOnly? DueDate, bool IsArchived);
