/*
 * Lists board templates, creates a board from one, saves a board as a new template and deletes
 * templates, each through one call on the shared ApiClient.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Client;

/// <summary>Board templates against the Raltalix API.</summary>
public sealed class HttpTemplateService(ApiClient api) : ITemplateService
{
    public Task<List<BoardTemplate>> GetAllAsync()
        => api.GetAsync<List<BoardTemplate>>("templates");

    /// <summary>
    /// Only the new board's name goes in the body; the route chooses the template.
    /// </summary>
    public Task<Board?> CreateBoardAsync(Guid templateId, string name)
        => api.PostAsync<Board>($"templates/{templateId}/boards", new CreateFromTemplateRequest(name));

    public Task<BoardTemplate?> SaveFromBoardAsync(Guid boardId, SaveTemplateRequest request)
        => api.PostAsync<BoardTemplate>($"boards/{boardId}/template", request);

    public Task DeleteAsync(Guid templateId) => api.DeleteAsync($"templates/{templateId}");
}
