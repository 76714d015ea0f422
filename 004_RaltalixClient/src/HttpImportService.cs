/*
 * Posts an already parsed ImportedBoard to the import route in one request. It returns the created
 * board, or null when PostAsync yields none.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IImportService"/> that talks to a self-hosted Raltalix server. This class only
/// ships the imported document across.
/// </summary>
public sealed class HttpImportService : IImportService
{
    private readonly ApiClient _api;

    public HttpImportService(ApiClient api) => _api = api;

    public Task<Board?> ImportAsync(ImportedBoard board) => _api.PostAsync<Board>("import", board);
}
