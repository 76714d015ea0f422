/*
 * Stand-in for the app's API server: duplicating a task and changing many at once, through Core's
 * TaskBulkService (with the board's automations run on each copy).
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public static class TaskBulk
{
    public static void MapTaskBulk(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapPost("tasks/{id:guid}/duplicate", (Guid id, DuplicateRequest body, ITaskBulkService bulk) => bulk.DuplicateAsync(id, body.ColumnId));
        v1.MapPost("tasks/bulk", (BulkTaskRequest body, ITaskBulkService bulk) => bulk.ApplyAsync(body));
    }
}
