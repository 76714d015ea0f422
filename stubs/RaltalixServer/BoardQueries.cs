/*
 * Stand-in for the app's API server: the board reads IBoardQueries describes, straight from the
 * repositories. One board's scope reads that board (null for the personal one); the all-boards
 * scope reads everything the person may see.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class BoardQueries(
    IBoardRepository boards,
    IBoardColumnRepository columns,
    ILabelRepository labels,
    IBoardFieldRepository fields) : IBoardQueries
{
    public Task<List<Board>> GetBoardsAsync() => boards.GetAllAsync();

    public Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope) =>
        scope.AllBoards ? columns.GetAllAsync() : columns.GetByBoardAsync(scope.BoardId);

    public Task<List<Label>> GetLabelsAsync(TaskScope scope) =>
        scope.AllBoards ? labels.GetAllAsync() : labels.GetByBoardAsync(scope.BoardId);

    public Task<List<BoardField>> GetFieldsAsync(TaskScope scope) =>
        scope.AllBoards ? fields.GetAllAsync() : fields.GetByBoardAsync(scope.BoardId);
}
