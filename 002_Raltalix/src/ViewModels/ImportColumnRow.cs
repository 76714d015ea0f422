/*
 * Wraps an imported column as a summary-table row with its name, a localized task count and a done
 * flag, which starts from the column's own IsDone and raises change notifications when toggled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Import;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>Linha da tabela de resumo da importação: coluna + quantas tarefas/cartões será adicionada. É observable para
/// a coluna poder ser marcada como «concluída» ainda antes de ser confirmada (cartões movidos para Concluído).</summary>
public partial class ImportColumnRow : ObservableObject
{
    public ImportColumnRow(ImportedColumn column, int taskCount) { Column = column; TaskCount = taskCount; _isDone = column.IsDone; }
    public ImportedColumn Column { get; }
    public string Name => Column.Name;
    private readonly int TaskCount;
    /// <summary>
    /// Only a count of exactly one uses the singular text, so zero takes the plural format.
    /// </summary>
    public string Count => TaskCount == 1 ? L.T("1 tarefa") : L.T("{0} tarefas", TaskCount);
    /// <summary>
    /// Toggling the generated IsDone property changes only this row's field, not Column.IsDone.
    /// </summary>
    [ObservableProperty] private bool _isDone;
}
