/*
 * Stand-in for the app's API server: board routes. Reads go through the stand-in's BoardQueries,
 * every change through Core's BoardService. A {board} segment is a board id, "personal" or "all"
 * (BoardRoute); anything else is not found.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public static class Boards
{
    public static void MapBoards(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("boards", (IBoardQueries queries) => queries.GetBoardsAsync());
        v1.MapGet("boards/archived", (IBoardService boards) => boards.GetArchivedBoardsAsync());
        v1.MapGet("boards/{board}/columns", (string board, IBoardQueries queries) => queries.GetColumnsAsync(Scope(board)));
        v1.MapGet("boards/{board}/labels", (string board, IBoardQueries queries) => queries.GetLabelsAsync(Scope(board)));
        v1.MapGet("boards/{board}/fields", (string board, IBoardQueries queries) => queries.GetFieldsAsync(Scope(board)));
        v1.MapGet("boards/{board}/columns/archived", (string board, IBoardService boards) => boards.GetArchivedColumnsAsync(BoardId(board)));

        v1.MapPost("boards", (CreateBoardRequest body, IBoardService boards) => boards.CreateBoardAsync(body.Name ?? string.Empty));
        v1.MapPut("boards/{board}/settings", (string board, BoardSettings body, IBoardService boards) => boards.SaveAsync(BoardId(board), body));
        v1.MapPost("boards/{id:guid}/archive", (Guid id, IBoardService boards) => boards.ArchiveBoardAsync(id));
        v1.MapPost("boards/{id:guid}/restore", (Guid id, IBoardService boards) => boards.RestoreBoardAsync(id));
        v1.MapDelete("boards/{id:guid}", (Guid id, IBoardService boards) => boards.DeleteBoardAsync(id));

        v1.MapPost("columns/{id:guid}/move", (Guid id, MoveColumnRequest body, IBoardService boards) => boards.MoveColumnAsync(id, body.TargetBoardId));
        v1.MapPost("columns/{id:guid}/archive", async (Guid id, IBoardService boards) => new ColumnTasksResult(await boards.ArchiveColumnAsync(id)));
        v1.MapPost("columns/{id:guid}/restore", async (Guid id, IBoardService boards) => new ColumnTasksResult(await boards.RestoreColumnAsync(id)));
    }

    /// <summary>The scope a {board} segment names.</summary>
    public static TaskScope Scope(string board) =>
        BoardRoute.TryParse(board, out var scope) ? scope : throw new NotFoundException(L.T("Quadro não encontrado."));

    /// <summary>One board a {board} segment names: its id, or null for the personal board.</summary>
    public static Guid? BoardId(string board) =>
        Scope(board) is { AllBoards: false } scope ? scope.BoardId : throw new NotFoundException(L.T("Quadro não encontrado."));
}
