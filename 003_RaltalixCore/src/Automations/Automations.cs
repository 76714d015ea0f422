/*
 * Plain records for defining an automation rule, switching it on or off, and describing one
 * scheduled run of it against a task.
 */
namespace Raltalix.Core.Automations;

using System.Text.Json.Serialization;

using Raltalix.Core.Enums;

/// <summary>
/// Every Action-prefixed field is nullable and may be left unset.
/// </summary>
public record AutomationRequest(
    AutomationTrigger Trigger,
    Guid? TriggerColumnId,
    AutomationAction Action,
    Guid? ActionColumnId,
    Guid? ActionLabelId,
    TaskPriority? ActionPriority,
    Guid? ActionUserId,
    int? ActionDays
);

public record AutomationEnabledRequest(
    bool Enabled
);

public record ScheduledAutomationRun(
    Guid AutomationId,
    Guid TaskId,
    Guid BoardOwnerId,
    Guid TenantId
);
