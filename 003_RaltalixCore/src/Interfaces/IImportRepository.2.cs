/*
 * Persists an ImportedBoard and returns the resulting Board.
 */
using Raltalix.Core.Import;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IImportRepository
{
    Task<Board> CreateAsync(ImportedBoard board);
}
