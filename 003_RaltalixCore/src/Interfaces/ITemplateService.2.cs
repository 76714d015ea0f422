using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Creates boards from templates and saves boards as templates; storage is left to
/// ITemplateRepository.
/// </summary>
public interface ITemplateService
{
    Task<List<BoardTemplate>> GetAllAsync();

    /// <summary>
    /// Cria um board completo a partir de um modelo.
    /// </summary>
    Task<Board> CreateBoardAsync(Guid templateId, string name);

    /// <summary>Salva o board atual como modelo.</summary>
    Task<BoardTemplate> SaveFromBoardAsync(Guid boardId, SaveTemplateRequest request);

    /// <summary>
    /// Deleting a template does not touch boards already created from it.
    /// </summary>
    Task DeleteAsync(Guid templateId);
}
