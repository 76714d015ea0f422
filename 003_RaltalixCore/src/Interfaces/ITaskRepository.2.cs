using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Repositório de TaskItem. Operações escopadas: GetByScope e GetDueOn exigem TaskScope.
/// GetAllAsync existe apenas para checagens administrativas.
/// </summary>
public interface ITaskRepository
{
    /// <summary>
    /// Not scoped by TaskScope, so a caller holding a bare id must check access itself.
    /// </summary>
    Task<TaskItem?> GetByIdAsync(Guid id);

    /// <summary>Todas as tarefas de todas as contas. Use só em rotinas de administração.</summary>
    Task<List<TaskItem>> GetAllAsync(bool includeDeleted = false);

    /// <summary>
    /// By default deleted tasks are excluded; pass true for trash views and restores.
    /// </summary>
    Task<List<TaskItem>> GetByScopeAsync(TaskScope scope, bool includeDeleted = false);

    /// <summary>Tarefas com prazo em date, dentro de scope.</summary>
    Task<List<TaskItem>> GetDueOnAsync(DateOnly date, TaskScope scope);

    /// <summary>
    /// Tarefas em atraso em relação a today, dentro de scope. "Em atraso" é só pelo calendário.
    /// </summary>
    Task<List<TaskItem>> GetOverdueAsync(DateOnly today, TaskScope scope);

    /// <summary>
    /// Terms arrive already split; an empty list gives the repository nothing to match.
    /// </summary>
    Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, IReadOnlyList<string> terms);

    /// <summary>
    /// Tarefas de qualquer conta com UpdatedAt posterior a since. Feito para o worker de automação, que
    /// atravessa contas e portanto não pode passar por RLS.
    /// </summary>
    Task<List<TaskItem>> GetUpdatedSinceAsync(DateTime since);

    /// <summary>
    /// Uses the current user, not a scope, so it returns tasks shared from other accounts.
    /// </summary>
    Task<List<TaskItem>> GetSharedWithMeAsync();

    Task RestoreAsync(Guid id);

    Task AddAsync(TaskItem task);

    /// <summary>
    /// Gravação completa otimista: só altera se Version ainda for expectedVersion.
    /// Lança TaskConflictException se já houve outra gravação no meio.
    /// </summary>
    Task UpdateAsync(TaskItem task, long? expectedVersion = null);

    /// <summary>Remove a atribuição de um usuário que saiu do tenant.</summary>
    Task ClearAssigneeAsync(Guid taskId, Guid userId);

    /// <summary>
    /// A soft delete keeps the row for RestoreAsync; DeleteAsync removes it for good, together with
    /// its children.
    /// </summary>
    Task SoftDeleteAsync(Guid id);

    /// <summary>Remove de vez a tarefa — e os filhos dela.</summary>
    Task<List<Guid>> DeleteAsync(Guid id);

    /// <summary>
    /// Coluna e posição só mudam por aqui e por PlaceAsync, nunca por UpdateAsync; TaskField não
    /// tem esses campos.
    /// </summary>
    Task MoveToColumnAsync(Guid taskId, Guid columnId);
    /// <summary>
    /// A null beforeTaskId places the task last in its column.
    /// </summary>
    Task PlaceAsync(Guid taskId, Guid? beforeTaskId);
    /// <summary>
    /// A null boardId detaches the task from any board.
    /// </summary>
    Task MoveToBoardAsync(Guid taskId, Guid? boardId);

    /// <summary>
    /// Cria a próxima ocorrência da tarefa recorrente.
    /// </summary>
    Task<Guid> AddOccurrenceAsync(Guid sourceTaskId, DateOnly dueDate);

    /// <summary>
    /// Replaces the whole label set; an empty sequence clears every label.
    /// </summary>
    Task SetLabelsAsync(Guid taskId, IEnumerable<Guid> labelIds);
    /// <summary>
    /// A null value in the dictionary holds no field value for that key.
    /// </summary>
    Task SetFieldValuesAsync(Guid taskId, IReadOnlyDictionary<Guid, string?> values);
}
