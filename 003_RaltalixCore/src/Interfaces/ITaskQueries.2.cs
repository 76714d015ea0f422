using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Queries de montagem de tela: filtro de board e busca global.</summary>
public interface ITaskQueries
{
    /// <summary>
    /// The today argument comes from the caller, so overdue filtering follows the requester's
    /// calendar day.
    /// </summary>
    Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today);

    /// <summary>
    /// Takes the raw query text; ITaskRepository.SearchCommentsAsync takes it already split into
    /// terms.
    /// </summary>
    Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query);

    Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId);

    Task<TaskItem> GetTaskAsync(Guid taskId);
}
