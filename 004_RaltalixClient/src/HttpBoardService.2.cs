/*
 * Sends board changes to the API through the shared ApiClient, one request per method with no
 * client-side state: creating, saving settings, archiving, deleting and moving a column.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Client;

/// <summary>Board settings against the Raltalix API.</summary>
public sealed class HttpBoardService(ApiClient api) : IBoardService
{
    public Task<Board?> CreateBoardAsync(string name)
        => api.PostAsync<Board>("boards", new CreateBoardRequest(name));

    /// <summary>
    /// The board id may be null, and BoardRoute.For turns it into the route segment, as the query
    /// services do for a scope.
    /// </summary>
    public Task SaveAsync(Guid? boardId, BoardSettings settings)
        => api.PutAsync($"boards/{BoardRoute.For(boardId)}/settings", settings);

    public Task ArchiveBoardAsync(Guid boardId)
        => api.PostAsync($"boards/{boardId}/archive");

    public Task DeleteBoardAsync(Guid boardId)
        => api.DeleteAsync($"boards/{boardId}");

    public Task MoveColumnAsync(Guid columnId, Guid? targetBoardId)
        => api.PostAsync($"columns/{columnId}/move", new MoveColumnRequest(targetBoardId));
}
