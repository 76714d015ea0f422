/*
 * Storage for board templates: list those available, find one by id, add and delete.
 */
using Raltalix.Core.Templates;

namespace Raltalix.Core.Interfaces;

public interface ITemplateRepository
{
    Task<List<BoardTemplate>> GetAvailableAsync();
    Task<BoardTemplate?> GetByIdAsync(Guid id);
    Task AddAsync(BoardTemplate template);
    Task DeleteAsync(Guid id);
}
