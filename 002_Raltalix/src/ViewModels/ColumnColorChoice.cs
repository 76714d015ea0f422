/*
 * Pairs an unchanging colour string with a selection flag, so toggling selection never alters the
 * swatch's colour.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

/// <summary>
/// One swatch in the color row of the Edit Column dialog. Wraps a color value
/// with a bool selected flag so the view can switch the selected swatch's
/// border without smearing UI concerns into the model layer.
/// </summary>
public partial class ColumnColorChoice : ObservableObject
{
    /// <summary>
    /// Nothing here keeps only one swatch selected; each flag changes independently.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public ColumnColorChoice(string color) => Color = color;

    public string Color { get; }
}
