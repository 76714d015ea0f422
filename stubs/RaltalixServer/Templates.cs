/*
 * Stand-in for the app's API server: template routes, served by the stand-in's TemplateService.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

public static class Templates
{
    public static void MapTemplates(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("templates", (ITemplateService templates) => templates.GetAllAsync());
        v1.MapPost("templates", (NewTemplateRequest body, ITemplateService templates) => templates.CreateAsync(body));
        v1.MapPost("templates/{id:guid}/boards", (Guid id, CreateFromTemplateRequest body, ITemplateService templates) => templates.CreateBoardAsync(id, body.Name));
        v1.MapPost("boards/{id:guid}/template", (Guid id, SaveTemplateRequest body, ITemplateService templates) => templates.SaveFromBoardAsync(id, body));
        v1.MapDelete("templates/{id:guid}", (Guid id, ITemplateService templates) => templates.DeleteAsync(id));
    }
}
