namespace Raltalix.Core.Automations;

using Raltalix.Core.Enums;

/// <summary>
/// A board's rule: when Trigger happens (in the Anchor column, for MovedToColumn), take Action
/// with its target. Description is the rule in words, as the board shows it.
/// </summary>
public class BoardAutomation
{
    public Guid Id { get; set; }
    public Guid BoardId { get; set; }
    public AutomationTrigger Trigger { get; set; }
    public Guid? Anchor { get; set; }
    public AutomationAction Action { get; set; }
    public Guid? TargetColumn { get; set; }
    public Guid? TargetLabel { get; set; }
    public TaskPriority? TargetPriority { get; set; }
    public Guid? TargetUserId { get; set; }
    public int? Value { get; set; }
    public bool Enabled { get; set; } = true;
    public string Description { get; set; } = string.Empty;
}
