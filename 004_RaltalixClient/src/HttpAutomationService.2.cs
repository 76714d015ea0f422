/*
 * Maps the automation operations of IAutomationService onto REST routes, one call on the shared
 * ApiClient per method. Listing and adding are addressed by board, while enabling and deleting
 * address the automation by its own id alone.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>Board automations against the Raltalix API.</summary>
public sealed class HttpAutomationService(ApiClient api) : IAutomationService
{
    public Task<List<BoardAutomation>> GetAsync(Guid boardId)
        => api.GetAsync<List<BoardAutomation>>($"boards/{boardId}/automations");

    public Task<BoardAutomation> AddAsync(Guid boardId, AutomationRequest request)
        => api.PostAsync<BoardAutomation>($"boards/{boardId}/automations", request);

    public Task SetEnabledAsync(Guid automationId, bool enabled)
        => api.PutAsync($"automations/{automationId}/enabled", new AutomationEnabledRequest(enabled));

    public Task DeleteAsync(Guid automationId) => api.DeleteAsync($"automations/{automationId}");
}
