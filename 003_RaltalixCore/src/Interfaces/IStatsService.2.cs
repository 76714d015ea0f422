using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Core.Interfaces;

/// <summary>Estatísticas do board — vazão, tempo de ciclo, lead time, aging, WIP.</summary>
public interface IStatsService
{
    /// <summary>
    /// Calcula as estatísticas do board. overdue se refere a dias do calendário
    /// pela data de hoje de quem pede (enviado pelo cliente).
    /// </summary>
    Task<BoardStats> GetAsync(TaskScope scope, DateOnly today);
}
