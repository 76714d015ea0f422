/*
 * Lists, adds, switches on or off, and deletes a board's automations over the shared ApiClient.
 * Board-level routes carry the board id, while later changes address the automation by its own id,
 * taken from what GetAsync or AddAsync returned.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Automations;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IAutomationService"/> over the server — the shape counterpart of SupabaseAutomationService.
/// </summary>
public sealed class HttpAutomationService : IAutomationService
{
    private readonly ApiClient _api;

    public HttpAutomationService(ApiClient api) => _api = api;

    public Task<List<BoardAutomation>> GetAsync(Guid boardId) => _api.GetAsync<List<BoardAutomation>>($"boards/{boardId}/automations");

    /// <summary>
    /// AddAsync may return null, passing through PostAsync's nullable result.
    /// </summary>
    public Task<BoardAutomation?> AddAsync(Guid boardId, AutomationRequest request)
        => _api.PostAsync<BoardAutomation>($"boards/{boardId}/automations", request);

    public Task SetEnabledAsync(Guid automationId, bool enabled) => _api.PutAsync($"automations/{automationId}/enabled", new AutomationEnabledRequest(enabled));

    public Task DeleteAsync(Guid automationId) => _api.DeleteAsync($"automations/{automationId}");
}
