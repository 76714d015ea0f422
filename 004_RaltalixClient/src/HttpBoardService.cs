/*
 * Turns board and column changes into calls on the shared ApiClient. Saving settings and listing
 * archived columns take a nullable board id through BoardRoute.For. Archive, restore and delete
 * need a concrete board id, and column moves and archiving are addressed by column id alone.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IBoardService"/> that calls the self-hosted Raltalix server. The shape counterpart
/// of <c>SupabaseBoardService</c>: same contract, the deciding happens over there.
/// </summary>
public sealed class HttpBoardService : IBoardService
{
    private readonly ApiClient _api;

    public HttpBoardService(ApiClient api) => _api = api;

    public Task<Board> CreateBoardAsync(string name) => _api.PostAsync<Board>("boards", new CreateBoardRequest(name));

    /// <summary>
    /// BoardRoute.For builds the board segment from the nullable id, the same helper the
    /// archived-column read uses, so both calls reach the same board route.
    /// </summary>
    public Task SaveAsync(Guid? boardId, BoardSettings settings) => _api.PutAsync($"boards/{BoardRoute.For(boardId)}/settings", settings);

    public Task ArchiveBoardAsync(Guid boardId) => _api.PostAsync($"boards/{boardId}/archive");

    public Task<List<Board>> GetArchivedBoardsAsync() => _api.GetAsync<List<Board>>("boards/archived");

    public Task RestoreBoardAsync(Guid boardId) => _api.PostAsync($"boards/{boardId}/restore");

    public Task DeleteBoardAsync(Guid boardId) => _api.DeleteAsync($"boards/{boardId}");

    /// <summary>
    /// A null targetBoardId is sent in the body unchanged.
    /// </summary>
    public Task MoveColumnAsync(Guid columnId, Guid? targetBoardId) => _api.PostAsync($"columns/{columnId}/move", new MoveColumnRequest(targetBoardId));

    /// <summary>
    /// Both column calls return the Tasks number from the server's ColumnTasksResult.
    /// </summary>
    public async Task<int> ArchiveColumnAsync(Guid columnId)
        => (await _api.PostAsync<ColumnTasksResult>($"columns/{columnId}/archive")).Tasks;

    public async Task<int> RestoreColumnAsync(Guid columnId)
        => (await _api.PostAsync<ColumnTasksResult>($"columns/{columnId}/restore")).Tasks;

    public Task<List<ArchivedColumn>> GetArchivedColumnsAsync(Guid? boardId)
        => _api.GetAsync<List<ArchivedColumn>>($"boards/{BoardRoute.For(boardId)}/columns/archived");
}
