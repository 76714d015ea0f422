/*
 * Column in the board form. Its kind starts as the first entry of ColumnKindOption.All, which is
 * Normal. The task limit is kept as editable text and turned into a number only when read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Globalization;

namespace Raltalix.ViewModels;

/// <summary>
/// Coluna do <see cref="BoardFormViewModel"/> com papel e limite opcional. O limite é
/// guardado como texto livre e interpretado em <see cref="MaxTasks"/>.
/// </summary>
public partial class EditableColumn : EditableBoardItem
{
    [ObservableProperty]
    private ColumnKindOption _kind = ColumnKindOption.All[0];

    [ObservableProperty]
    private string _maxTasksText = string.Empty;

    /// <summary>Limite interpretado: null = sem limite (vazio, inválido ou menor que 1).</summary>
    public int? MaxTasks
    {
        // The text is trimmed and parsed in the current culture. " 5 " gives 5, while "0", "-2"
        // and "abc" give null. Init writes the value back as text in the same culture, and null
        // becomes empty.
        get => int.TryParse(MaxTasksText.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out var n) && n > 0
            ? n
            : null;
        init => MaxTasksText = value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
