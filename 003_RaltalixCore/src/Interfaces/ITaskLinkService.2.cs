using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces
{
    /// <summary>
    /// The service layer over ITaskLinkRepository; the repository skips RLS, so access checks
    /// belong here.
    /// </summary>
    public interface ITaskLinkService
    {
        /// <summary>Vínculos e dependências de uma tarefa.</summary>
        Task<TaskLinks> GetAsync(Guid taskId);

        /// <summary>Adiciona um bloqueio sobre a tarefa.</summary>
        Task AddBlockerAsync(Guid taskId, Guid blockerTaskId);

        /// <summary>Remove um bloqueio da tarefa.</summary>
        Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId);

        /// <summary>Retira a tarefa do pai dela.</summary>
        Task DetachFromParentAsync(Guid taskId);
    }
}
