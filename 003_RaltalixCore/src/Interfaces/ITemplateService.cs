/*
 * Template operations for the current scope: listing templates, making a board from one, saving a
 * board's columns as a template or building one from chosen columns, and deleting a template.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Core.Interfaces;

public interface ITemplateService
{
    /// <summary>
    /// Lists the templates the caller can use.
    /// </summary>
    Task<List<BoardTemplate>> GetAllAsync();

    /// <summary>
    /// Creates a new board in the current scope (personal or company) with the columns from the template.
    /// </summary>
    Task<Board> CreateBoardAsync(Guid templateId, string name);

    /// <summary>
    /// Saves a board's columns into a new template (the current owner's or company's, depending on the scope).
    /// </summary>
    Task<BoardTemplate> SaveFromBoardAsync(Guid boardId, SaveTemplateRequest request);

    /// <summary>
    /// Creates a template from the selected columns (may mix columns from different boards) in the current scope.
    /// </summary>
    Task<BoardTemplate> CreateAsync(NewTemplateRequest request);

    /// <summary>Deletes a template of the current scope (G-118).</summary>
    Task DeleteAsync(Guid templateId);
}
