/*
 * Two bulk task operations: duplicating one task into a column, and applying a single edit to many
 * tasks. The bulk edit answers with a BulkResult rather than failing on tasks the caller may not
 * touch.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

public interface ITaskBulkService
{
    /// <summary>Copies the task into <paramref name="columnId"/>, leaving the original where it is. The copy is
    /// independent from the moment it exists (see docs/tasks.md).</summary>
    Task<TaskItem> DuplicateAsync(Guid taskId, Guid columnId);

    /// <summary>Applies one edit to many tasks at once. Tasks the caller may not act on are counted, not failed: whether they
    /// exist is none of theirs to learn (G-117).</summary>
    Task<BulkResult> ApplyAsync(BulkTaskRequest request);
}
