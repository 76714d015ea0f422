using Raltalix.Core.Enums;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Hands a parsed file to the server, which builds the board from it.</summary>
public sealed class HttpImportService(ApiClient api) : IImportService
{
    /// <summary>
    /// The client only parses; the board is built server-side and returned, or null if none comes
    /// back.
    /// </summary>
    public Task<Board?> ImportAsync(ImportedBoard board)
        => api.PostAsync<Board>("import", board);
}
