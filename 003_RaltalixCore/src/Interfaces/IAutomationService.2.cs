/*
 * Board-level management of automations: list them, add one from a request, enable or disable it,
 * and delete it.
 */
using Raltalix.Core.Automations;

namespace Raltalix.Core.Interfaces;

public interface IAutomationService
{
    Task<List<BoardAutomation>> GetAsync(Guid boardId);
    Task<BoardAutomation> AddAsync(Guid boardId, AutomationRequest request);
    Task SetEnabledAsync(Guid automationId, bool enabled);
    Task DeleteAsync(Guid automationId);
}
