/*
 * Edits a task's checklist over the API. Reading and adding address the parent task, while
 * renaming, ticking and deleting address the item by its own id.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>Checklist-item editing against the Raltalix API.</summary>
public sealed class HttpChecklistService(ApiClient api) : IChecklistService
{
    public Task<List<ChecklistItem>> GetAsync(Guid taskId)
        => api.GetAsync<List<ChecklistItem>>($"tasks/{taskId}/checklist");

    public Task<ChecklistItem> AddAsync(Guid taskId, string text)
        => api.PostAsync<ChecklistItem>($"tasks/{taskId}/checklist", new ChecklistItemRequest(text));

    public Task RenameAsync(Guid itemId, string text)
        => api.PutAsync($"checklist/{itemId}", new ChecklistItemRequest(text));

    /// <summary>
    /// The done flag goes as a POST with the flag in the body, whereas renaming is a PUT to the
    /// item itself.
    /// </summary>
    public Task SetDoneAsync(Guid itemId, bool done)
        => api.PostAsync($"checklist/{itemId}/done", new ChecklistDoneRequest(done));

    public Task DeleteAsync(Guid itemId) => api.DeleteAsync($"checklist/{itemId}");
}
