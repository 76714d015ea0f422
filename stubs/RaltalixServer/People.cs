/*
 * Stand-in for the app's API server: people, sharing and e-mail invitation routes, through Core's
 * PeopleService. Tasks and boards have the same routes under their own prefix; an e-mail in a
 * route or query arrives unescaped. Finding nobody by e-mail is 404, which the client reads as
 * null.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Server;

public static class People
{
    public static void MapPeople(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("tasks/{id:guid}/people", (Guid id, IPeopleService people) => people.GetTaskPeopleAsync(id));
        v1.MapPut("tasks/{id:guid}/people/{userId:guid}", (Guid id, Guid userId, SharePermissionRequest body, IPeopleService people) =>
            people.ShareTaskAsync(id, userId, body.Permission));
        v1.MapDelete("tasks/{id:guid}/people/{userId:guid}", (Guid id, Guid userId, IPeopleService people) => people.UnshareTaskAsync(id, userId));
        v1.MapGet("boards/{id:guid}/people", (Guid id, IPeopleService people) => people.GetBoardPeopleAsync(id));
        v1.MapPut("boards/{id:guid}/people/{userId:guid}", (Guid id, Guid userId, SharePermissionRequest body, IPeopleService people) =>
            people.ShareBoardAsync(id, userId, body.Permission));
        v1.MapDelete("boards/{id:guid}/people/{userId:guid}", (Guid id, Guid userId, IPeopleService people) => people.UnshareBoardAsync(id, userId));

        v1.MapGet("people/find", async (string? email, IPeopleService people) =>
            await people.FindByEmailAsync(email ?? string.Empty) ?? throw new NotFoundException(L.T("Pessoa não encontrada.")));
        v1.MapGet("people/colleagues", (IPeopleService people) => people.GetColleaguesAsync());

        v1.MapPost("tasks/{id:guid}/invites", async (Guid id, InviteByEmailRequest body, IPeopleService people) =>
            new ShareInviteResponse(await people.InviteToTaskAsync(id, body.Email, body.Permission)));
        v1.MapGet("tasks/{id:guid}/invites", (Guid id, IPeopleService people) => people.GetTaskInvitesAsync(id));
        v1.MapDelete("tasks/{id:guid}/invites/{email}", (Guid id, string email, IPeopleService people) => people.CancelTaskInviteAsync(id, email));
        v1.MapPost("boards/{id:guid}/invites", async (Guid id, InviteByEmailRequest body, IPeopleService people) =>
            new ShareInviteResponse(await people.InviteToBoardAsync(id, body.Email, body.Permission)));
        v1.MapGet("boards/{id:guid}/invites", (Guid id, IPeopleService people) => people.GetBoardInvitesAsync(id));
        v1.MapDelete("boards/{id:guid}/invites/{email}", (Guid id, string email, IPeopleService people) => people.CancelBoardInviteAsync(id, email));
    }
}
