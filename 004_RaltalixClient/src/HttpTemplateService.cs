/*
 * Lists, creates and deletes board templates and turns them into boards, one request each on the
 * shared ApiClient. Creating a board from a template posts under the template, while saving a
 * board as a template posts under the board. Templates made from scratch go straight to templates.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ITemplateService"/> that talks to a self-hosted Raltalix server — the shape
/// counterpart of <c>SupabaseTemplateService</c>.
/// </summary>
public sealed class HttpTemplateService : ITemplateService
{
    private readonly ApiClient _api;

    public HttpTemplateService(ApiClient api) => _api = api;

    public Task<List<BoardTemplate>> GetAllAsync() => _api.GetAsync<List<BoardTemplate>>("templates");

    /// <summary>
    /// Only the new board's name goes in the body, and the template is named in the route.
    /// </summary>
    public Task<Board> CreateBoardAsync(Guid templateId, string name)
        => _api.PostAsync<Board>($"templates/{templateId}/boards", new CreateFromTemplateRequest(name));

    public Task<BoardTemplate> SaveFromBoardAsync(Guid boardId, SaveTemplateRequest request)
        => _api.PostAsync<BoardTemplate>($"boards/{boardId}/template", request);

    public Task<BoardTemplate> CreateAsync(NewTemplateRequest request)
        => _api.PostAsync<BoardTemplate>("templates", request);

    public Task DeleteAsync(Guid templateId) => _api.DeleteAsync($"templates/{templateId}");
}
