/*
 * Reads boards and a board's columns, labels and fields with GET calls on the shared ApiClient,
 * and holds no state of its own.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Read-only board access against the Raltalix API.</summary>
public sealed class HttpBoardQueries(ApiClient api) : IBoardQueries
{
    public Task<List<Board>> GetBoardsAsync()
        => api.GetAsync<List<Board>>("boards");

    /// <summary>
    /// BoardRoute.For(scope) supplies the board segment of the route, the same helper the label and
    /// field reads use.
    /// </summary>
    public Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope)
        => api.GetAsync<List<BoardColumn>>($"boards/{BoardRoute.For(scope)}/columns");

    public Task<List<Label>> GetLabelsAsync(TaskScope scope)
        => api.GetAsync<List<Label>>($"boards/{BoardRoute.For(scope)}/labels");

    public Task<List<BoardField>> GetFieldsAsync(TaskScope scope)
        => api.GetAsync<List<BoardField>>($"boards/{BoardRoute.For(scope)}/fields");
}
