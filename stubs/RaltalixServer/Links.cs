/*
 * Stand-in for the app's API server: task link routes (parent, subtasks, blockers), through the
 * stand-in's TaskLinkService. Every route starts from the task being changed.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Links
{
    public static void MapLinks(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("tasks/{id:guid}/links", (Guid id, ITaskLinkService links) => links.GetAsync(id));
        v1.MapPost("tasks/{id:guid}/blockers", (Guid id, BlockerRequest body, ITaskLinkService links) => links.AddBlockerAsync(id, body.BlockerTaskId));
        v1.MapDelete("tasks/{id:guid}/blockers/{blockerId:guid}", (Guid id, Guid blockerId, ITaskLinkService links) => links.RemoveBlockerAsync(id, blockerId));
        v1.MapPut("tasks/{id:guid}/parent", (Guid id, ParentRequest body, ITaskLinkService links) => links.SetParentAsync(id, body.ParentTaskId));
        v1.MapDelete("tasks/{id:guid}/parent", (Guid id, ITaskLinkService links) => links.DetachFromParentAsync(id));
    }
}
