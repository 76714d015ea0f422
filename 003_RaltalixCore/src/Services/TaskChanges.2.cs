using Raltalix.Core.Enums;

namespace Raltalix.Core.Services;

/// <summary>
/// Represents a set of changes to apply to a task.
/// </summary>
public record TaskChanges(
    string? Title,
    DateOnly? DueDate,
    TaskPriority Priority,
    Guid? BoardId,
    IReadOnlyCollection<Guid>? LabelIds,
    long? ExpectedVersion = null,
    TaskRecurrence? Recurrence = null,
    string? Description = null,
    IReadOnlyDictionary<Guid, string>? FieldValues = null,
    DateOnly? StartDate = null);
