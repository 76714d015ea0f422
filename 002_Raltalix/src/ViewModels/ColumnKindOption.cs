/*
 * Pairs each column kind with the localized label and hint that the board form shows when choosing
 * a column's role.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using System.Collections.Generic;
using System.Linq;

namespace Raltalix.ViewModels;

/// <summary>Papel de coluna, com rótulo e dica exibidos no formulário de quadro.</summary>
public record ColumnKindOption(ColumnKind Kind, string Label, string Hint)
{
    /// <summary>
    /// Expression-bodied, so each read builds a new list with texts localized at that moment;
    /// records compare by value, so entries from separate reads are still equal.
    /// </summary>
    public static IReadOnlyList<ColumnKindOption> All =>
    [
        new ColumnKindOption(ColumnKind.Normal, L.T("Normal"), L.T("Etapa de trabalho.")),
        new ColumnKindOption(ColumnKind.Done, L.T("Concluída"), L.T("Mover para esta coluna conclui a tarefa.")),
        new ColumnKindOption(ColumnKind.Notes, L.T("Anotações"), L.T("Referência e anotações: fora de prazos, atrasos, linha do tempo e painel.")),
    ];

    /// <summary>
    /// First throws if the kind has no entry in All.
    /// </summary>
    public static ColumnKindOption For(ColumnKind kind) => All.First(o => o.Kind == kind);
}
