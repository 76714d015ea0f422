/*
 * Pairs a fixed ColumnKindOption with a selection flag; only the flag can change and notify the
 * view.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

/// <summary>
/// A selectable column-edit kind for the radio-button group in the
/// Edit Column dialog. The bool IsSelected drives button appearance — this
/// keeps the enum-to-highlight mapping inside the VM instead of smearing it
/// across XAML style triggers.
/// </summary>
public partial class ColumnKindChoice : ObservableObject
{
    /// <summary>
    /// The toolkit generates the public IsSelected property from this field, raising
    /// PropertyChanged only on a real change.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public ColumnKindChoice(ColumnKindOption option) => Option = option;

    public ColumnKindOption Option { get; }
}
