using Raltalix.Core.Localization;

namespace Raltalix.Core.Models;

/// <summary>
/// Template padrão de colunas de um quadro (nome + IsDone).
/// </summary>
public static class DefaultBoardTemplate
{
    /// <summary>
    /// An expression body builds a new list on every read, so L.T translates the names each time.
    /// Only the last column is marked done.
    /// </summary>
    public static IReadOnlyList<(string Name, bool IsDone)> Columns =>
    [
        (L.T("A fazer"), false),
        (L.T("Em andamento"), false),
        (L.T("Aguardando"), false),
        (L.T("Concluído"), true),
    ];
}
