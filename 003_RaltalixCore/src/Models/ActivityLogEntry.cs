/*
 * Holds one task activity event, keeping the task's owner at event time separate from the optional
 * actor who caused it.
 */
using System;

namespace Raltalix.Core.Models;

/// <summary>
/// Entrada da linha de atividade da tarefa.
/// </summary>
public class ActivityLogEntry
{
    public Guid Id { get; set; }
    /// <summary>Dono no momento do evento.</summary>
    public Guid OwnerUserId { get; set; }
    public Guid TaskId { get; set; }
    /// <summary>Quem fez; pode ser nulo.</summary>
    public Guid? ActorUserId { get; set; }
    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string EventType { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
}
