namespace Raltalix.Core.Models;

/// <summary>One entry in a task's history.</summary>
public class ActivityLogEntry
{
    /// <summary>
    /// Entries belong to one task and carry its owner, so history can be filtered by either.
    /// </summary>
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    public Guid TaskId { get; set; }
    /// <summary>Who did it, if known.</summary>
    public Guid? ActorUserId { get; set; }
    /// <summary>What kind of change this is.</summary>
    public string EventType { get; set; } = string.Empty;
    /// <summary>
    /// Free text alongside the event type; may be absent.
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// When the change happened, not when it was read.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}
