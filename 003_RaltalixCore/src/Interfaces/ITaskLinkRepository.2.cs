using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Repositório dos relacionamentos de tarefa — dependências e hierarquia pai/filho. Não filtrado
/// por RLS.
/// Uma "dependência" liga duas tarefas — "A bloqueia B".
/// </summary>
public interface ITaskLinkRepository
{
    /// <summary>
    /// Not filtered by RLS, so the service layer must check access to the task first.
    /// </summary>
    Task<TaskLinks> GetAsync(Guid taskId);

    /// <summary>
    /// Ids de todas as tarefas que bloqueiam a tarefa.
    /// </summary>
    Task<HashSet<Guid>> GetAllBlockersAsync(Guid taskId);

    /// <summary>
    /// Stores "blockedByTaskId blocks taskId"; the argument order is the reverse of the wording "A
    /// blocks B".
    /// </summary>
    Task AddDependencyAsync(Guid taskId, Guid blockedByTaskId);
    Task RemoveDependencyAsync(Guid taskId, Guid blockedByTaskId);

    /// <summary>Zera o pai da tarefa.</summary>
    Task DetachFromParentAsync(Guid taskId);
}
