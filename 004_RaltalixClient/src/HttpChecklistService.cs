/*
 * Maps each checklist operation onto one web API call through the shared ApiClient. Listing and
 * adding are addressed by the task id, while rename, done state and delete are addressed by the
 * checklist item's own id.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

public sealed class HttpChecklistService : IChecklistService
{
    private readonly ApiClient _api;
    public HttpChecklistService(ApiClient api) { _api = api; }

    public Task<List<ChecklistItem>> GetAsync(Guid taskId)
        => _api.GetAsync<List<ChecklistItem>>($"tasks/{taskId}/checklist");

    public Task<ChecklistItem> AddAsync(Guid taskId, string text)
        => _api.PostAsync<ChecklistItem>($"tasks/{taskId}/checklist", new ChecklistItemRequest(text));

    public Task RenameAsync(Guid itemId, string text)
        => _api.PutAsync($"checklist/{itemId}", new ChecklistItemRequest(text));

    /// <summary>
    /// Sends the wanted done value rather than a toggle, so calling it twice with the same value
    /// asks for the same final state.
    /// </summary>
    public Task SetDoneAsync(Guid itemId, bool done)
        => _api.PostAsync($"checklist/{itemId}/done", new ChecklistDoneRequest(done));

    public Task DeleteAsync(Guid itemId) => _api.DeleteAsync($"checklist/{itemId}");
}
