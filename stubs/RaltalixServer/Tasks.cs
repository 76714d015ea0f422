/*
 * Stand-in for the app's API server: task routes. Changes go through the stand-in's TaskService,
 * reads through Core's TaskQueries. A task the person cannot see is not found (404), which the
 * client reads as null for tasks/{id}. The list filter is read leniently: an unknown name lists
 * the active tasks, and a missing or unreadable day is today.
 */
using System.Globalization;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Services;

namespace Raltalix.Server;

public static class Tasks
{
    public static void MapTasks(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapPost("tasks", (NewTask body, ITaskService tasks) => tasks.CreateAsync(body));
        v1.MapPut("tasks/{id:guid}", (Guid id, TaskChanges body, ITaskService tasks) => tasks.UpdateAsync(id, body));
        v1.MapPut("tasks/{id:guid}/assignee", (Guid id, AssignRequest body, ITaskService tasks) => tasks.AssignAsync(id, body.UserId));
        v1.MapPost("tasks/{id:guid}/move", (Guid id, MoveTaskRequest body, ITaskService tasks) => tasks.MoveToColumnAsync(id, body.ColumnId, body.ViaDrag));
        v1.MapPost("tasks/{id:guid}/place", (Guid id, PlaceTaskRequest body, ITaskService tasks) => tasks.PlaceAsync(id, body.ColumnId, body.BeforeTaskId));
        v1.MapPost("tasks/{id:guid}/advance", (Guid id, ITaskService tasks) => tasks.AdvanceAsync(id));
        v1.MapPost("tasks/{id:guid}/complete", (Guid id, ITaskService tasks) => tasks.CompleteAsync(id));
        v1.MapPost("tasks/{id:guid}/reopen", (Guid id, ITaskService tasks) => tasks.ReopenAsync(id));
        v1.MapPut("tasks/{id:guid}/completed-on", (Guid id, CompletedOnRequest body, ITaskService tasks) => tasks.SetCompletedOnAsync(id, body.Date));
        v1.MapPost("tasks/{id:guid}/archive", (Guid id, ITaskService tasks) => tasks.ArchiveAsync(id));
        v1.MapPost("tasks/{id:guid}/restore", (Guid id, ITaskService tasks) => tasks.RestoreAsync(id));
        v1.MapDelete("tasks/{id:guid}", (Guid id, ITaskService tasks) => tasks.DeleteAsync(id));
        v1.MapPost("columns/{id:guid}/archive-completed", async (Guid id, ITaskService tasks) => new ColumnTasksResult(await tasks.ArchiveCompletedAsync(id)));

        v1.MapGet("boards/{board}/tasks", (string board, string? filter, string? today, ITaskQueries queries, IClock clock) =>
            queries.GetTasksAsync(Boards.Scope(board),
                Enum.TryParse<TaskListFilter>(filter, ignoreCase: true, out var parsed) ? parsed : TaskListFilter.Active,
                DateOnly.TryParseExact(today, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : clock.Today));
        v1.MapGet("boards/{board}/comment-search", (string board, string? q, ITaskQueries queries) =>
            queries.SearchCommentsAsync(Boards.Scope(board), q ?? string.Empty));
        v1.MapGet("tasks/{id:guid}", async (Guid id, ITaskQueries queries) => await Visible(queries, id));
        v1.MapGet("tasks/{id:guid}/history", async (Guid id, ITaskQueries queries) =>
        {
            await Visible(queries, id);
            return await queries.GetHistoryAsync(id);
        });
    }

    private static async Task<Raltalix.Core.Models.TaskItem> Visible(ITaskQueries queries, Guid id) =>
        await queries.GetTaskAsync(id) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));
}
