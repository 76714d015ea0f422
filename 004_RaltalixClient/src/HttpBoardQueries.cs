/*
 * Reads the board list and each board's columns, labels and fields, each with one GET on the
 * shared ApiClient. The three per-board reads place the TaskScope into the route through
 * BoardRoute.For, so they address whichever board the scope names, while the board list takes no
 * scope.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IBoardQueries"/> that reads the board from the self-hosted Raltalix server. The
/// shape counterpart of <c>SupabaseBoardQueries</c>.
/// </summary>
public sealed class HttpBoardQueries : IBoardQueries
{
    private readonly ApiClient _api;

    public HttpBoardQueries(ApiClient api) => _api = api;

    public Task<List<Board>> GetBoardsAsync() => _api.GetAsync<List<Board>>("boards");

    public Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope)
        => _api.GetAsync<List<BoardColumn>>($"boards/{BoardRoute.For(scope)}/columns");

    public Task<List<Label>> GetLabelsAsync(TaskScope scope) => _api.GetAsync<List<Label>>($"boards/{BoardRoute.For(scope)}/labels");

    public Task<List<BoardField>> GetFieldsAsync(TaskScope scope) => _api.GetAsync<List<BoardField>>($"boards/{BoardRoute.For(scope)}/fields");
}
