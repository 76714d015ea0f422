using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Regras de negócio das tarefas — o ponto único do que acontece ao gravar uma tarefa.
/// </summary>
public interface ITaskService
{
    /// <summary>Cria a tarefa.</summary>
    Task<TaskItem> CreateAsync(NewTask input);

    /// <summary>
    /// Botão Salvar da edição. Só os campos informados em changes são alterados.
    /// </summary>
    Task UpdateAsync(Guid taskId, TaskChanges changes);

    /// <summary>Muda a coluna (drag, ou o campo Status). Qualquer outro campo fica como está.</summary>
    Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false);

    /// <summary>
    /// Soltura da tarefa — coluna e posição de uma vez. Null em beforeTaskId: cai por último na coluna.
    /// </summary>
    Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId);

    /// <summary>Atribui a tarefa a alguém (ou a ninguém).</summary>
    Task AssignAsync(Guid taskId, Guid? userId);

    /// <summary>Avanço rápido: pula para a próxima coluna na ordem do board.</summary>
    Task AdvanceAsync(Guid taskId);

    /// <summary>Arquiva — tira a tarefa da frente sem apagar nada.</summary>
    Task ArchiveAsync(Guid taskId);

    /// <summary>Recupera da lixeira ou do arquivo.</summary>
    Task RestoreAsync(Guid taskId);

    /// <summary>Exclui de vez.</summary>
    Task DeleteAsync(Guid taskId);
}
