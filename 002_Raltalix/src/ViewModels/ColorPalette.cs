/*
 * Holds a fixed list of eight hex color strings offered as choices for label and board colors.
 */
using System.Collections.Generic;

namespace Raltalix.ViewModels;
    /// <summary>Quick palette for labels and boards — soft colors that read well on both themes.</summary>
    public static class ColorPalette
    {
        public static IReadOnlyList<string> Colors { get; } =
        [
            "#D96C6C", "#D9A44D", "#E3C565", "#3FA796", "#4D9DE0", "#7E6CD9", "#C76CD9", "#8B8F98"
        ];
    }
