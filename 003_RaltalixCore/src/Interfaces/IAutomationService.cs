/*
 * Board-level automation operations: list a board's automations, add one from a request, toggle it
 * on or off, and delete it.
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
