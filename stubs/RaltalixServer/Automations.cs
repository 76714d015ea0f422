/*
 * Stand-in for the app's API server: automation routes, through the stand-in's AutomationService.
 * A board's list and a new rule are addressed by the board, later changes by the rule's own id.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Automations
{
    public static void MapAutomations(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("boards/{id:guid}/automations", (Guid id, IAutomationService automations) => automations.GetAsync(id));
        v1.MapPost("boards/{id:guid}/automations", (Guid id, AutomationRequest body, IAutomationService automations) =>
            automations.AddAsync(id, body));
        v1.MapPut("automations/{id:guid}/enabled", (Guid id, AutomationEnabledRequest body, IAutomationService automations) =>
            automations.SetEnabledAsync(id, body.Enabled));
        v1.MapDelete("automations/{id:guid}", (Guid id, IAutomationService automations) => automations.DeleteAsync(id));
    }
}
