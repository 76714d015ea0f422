/*
 * Stand-in for the app's API server: a scope's dashboard, worked out by Core's StatsCalculator
 * from what the person of the request sees in it, archived tasks included. One board is counted
 * by column, with its number fields summed; all boards are counted by board.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Server;

public sealed class StatsService(
    ITaskRepository tasks,
    IBoardRepository boards,
    IBoardQueries queries,
    IUserRepository users,
    ICurrentUserContext user) : IStatsService
{
    public async Task<BoardStats> GetAsync(TaskScope scope, DateOnly today)
    {
        if (scope is { AllBoards: false, BoardId: { } boardId } && await boards.GetByIdAsync(boardId) is null)
            throw new NotFoundException(L.T("Quadro não encontrado."));
        var boardNames = scope.AllBoards ? (await boards.GetAllAsync()).ToDictionary(b => b.Id, b => b.Name) : null;
        return StatsCalculator.Compute(
            await tasks.GetByScopeAsync(scope, includeDeleted: true),
            await queries.GetColumnsAsync(scope),
            await queries.GetLabelsAsync(scope),
            boardNames!,
            await queries.GetFieldsAsync(scope),
            today,
            (await users.GetByIdAsync(user.UserId))?.PersonalBoardName);
    }
}
