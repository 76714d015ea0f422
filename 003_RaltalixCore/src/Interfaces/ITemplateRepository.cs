/*
 * Storage for board templates: those available to the current scope, one by id, adding and
 * deleting.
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
