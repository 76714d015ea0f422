/*
 * One call builds the dashboard statistics for a task scope; the caller passes today so that
 * overdue is judged against that date.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Core.Interfaces;

public interface IStatsService
{
    /// <summary>The board dashboard for the scope as the caller may see it, with <paramref name="today"/> deciding which tasks are
    /// overdue.</summary>
    Task<BoardStats> GetAsync(TaskScope scope, DateOnly today);
}
