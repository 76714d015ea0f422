using Raltalix.Core.Import;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Where a board that came from a file is kept.
///
/// Nothing here reads a file and nothing here decides what an import means — the repository stores what the service
/// produced from it, in whichever scope is current.</summary>
public interface IImportRepository
{
    /// <summary>Creates the board with its columns, tasks, labels and fields, and returns it.</summary>
    Task<Board> CreateAsync(ImportedBoard board);

    /// <summary>Creates the board a new account opens onto, owned by <paramref name="ownerUserId"/>. See
    /// docs/auth.md.</summary>
    Task<Board> CreateWelcomeAsync(Guid ownerUserId, ImportedBoard board);
}
