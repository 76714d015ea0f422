namespace Raltalix.Core.Models;

/// <summary>A task's family and dependencies: its parent, its subtasks, what blocks it and what it blocks.</summary>
public record TaskLinks(LinkedTask? Parent, List<LinkedTask> Subtasks, List<LinkedTask> BlockedBy, List<LinkedTask> Blocking);
