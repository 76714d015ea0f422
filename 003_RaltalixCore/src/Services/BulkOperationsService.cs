/*
 * Immutable records carry a bulk task edit: the request names task ids, one BulkAction and
 * optional targets that default to null when unused, and the result gathers counts, failures and
 * created ids.
 */
using Raltalix.Core.Enums;

namespace Raltalix.Core.Services;

/// <summary>
/// Per-row outcome of a bulk operation: the success count, a list of failures and
/// the ids of any tasks that were created.
/// </summary>
public record BulkResult(int Succeeded, List<BulkFailure> Failures, List<Guid> CreatedTaskIds);

/// <summary>
/// Each failure keeps the task's id and title with a message, so a failed row can be reported by
/// name.
/// </summary>
public record BulkFailure(Guid TaskId, string Title, string Message);

/// <summary>
/// Request for a bulk operation across multiple tasks.
/// </summary>
public record BulkTaskRequest(
    IReadOnlyList<Guid> TaskIds,
    BulkAction Action,
    Guid? ColumnId = null,
    Guid? TargetTaskId = null,
    DateOnly? DueDate = null,
    TaskPriority? Priority = null,
    Guid? UserId = null,
    IReadOnlyList<Guid>? LabelIds = null,
    IReadOnlyDictionary<Guid, string?>? FieldValues = null);
