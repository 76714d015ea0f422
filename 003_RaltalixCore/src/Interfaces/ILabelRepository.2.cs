/*
 * Reads labels per board or all, and saves a board's labels as one list.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface ILabelRepository
{
    Task<List<Label>> GetByBoardAsync(Guid? boardId);
    Task<List<Label>> GetAllAsync();
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<Label> labels);
}
