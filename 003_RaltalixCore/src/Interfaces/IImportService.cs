/*
 * A single entry point that turns an already parsed ImportedBoard into an ordinary Board in the
 * current scope and returns that board.
 */
using Raltalix.Core.Import;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Creates a board out of a file somebody brought with them.
///
/// The file itself reaches here already parsed by the client. What comes out is a board exactly like one that nobody
/// imported: its tasks are editable, movable and deletable on their own, and a task migrated from Wekan is still just
/// a task.</summary>
public interface IImportService
{
    Task<Board> ImportAsync(ImportedBoard board);
}
