/*
 * Stand-in for the app's API server: checklist routes, through Core's ChecklistService. A list and
 * a new item are addressed by the task, the other changes by the item's own id.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Checklists
{
    public static void MapChecklists(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("tasks/{id:guid}/checklist", (Guid id, IChecklistService checklist) => checklist.GetAsync(id));
        v1.MapPost("tasks/{id:guid}/checklist", (Guid id, ChecklistItemRequest body, IChecklistService checklist) => checklist.AddAsync(id, body.Text));
        v1.MapPut("checklist/{id:guid}", (Guid id, ChecklistItemRequest body, IChecklistService checklist) => checklist.RenameAsync(id, body.Text));
        v1.MapPost("checklist/{id:guid}/done", (Guid id, ChecklistDoneRequest body, IChecklistService checklist) => checklist.SetDoneAsync(id, body.Done));
        v1.MapDelete("checklist/{id:guid}", (Guid id, IChecklistService checklist) => checklist.DeleteAsync(id));
    }
}
