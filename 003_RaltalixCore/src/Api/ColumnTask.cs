/*
 * Requests for moving or placing a task in a column, or moving a column.
 */
namespace Raltalix.Core.Api;

public record MoveTaskRequest(Guid ColumnId, bool ViaDrag);

public record PlaceTaskRequest(Guid ColumnId, Guid? BeforeTaskId);

public record MoveColumnRequest(Guid? TargetBoardId);
