/*
 * The service entry for imports: takes an ImportedBoard and returns the new Board.
 */
using Raltalix.Core.Import;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IImportService
{
    Task<Board> ImportAsync(ImportedBoard board);
}
