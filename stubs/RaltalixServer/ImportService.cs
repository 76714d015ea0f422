/*
 * Stand-in for the app's API server: a file brought in, already parsed by the client into an
 * ImportedBoard, becomes a board through the same import repository that builds boards from
 * templates and the welcome board, after the plan's board limit is checked.
 */
using Raltalix.Core.Exceptions;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public sealed class ImportService(IImportRepository imports, PlanService plans, IChangeFeed changeFeed) : IImportService
{
    public async Task<Board> ImportAsync(ImportedBoard board)
    {
        if (string.IsNullOrWhiteSpace(board.Name))
            throw new DomainException(L.T("O quadro precisa de nome."));
        await plans.RequireNewBoardAsync();
        var created = await imports.CreateAsync(board);
        await changeFeed.BoardChangedAsync(created.Id);
        return created;
    }
}
