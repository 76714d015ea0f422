/*
 * Three immutable records hand precomputed dashboard values to the view, and their derived flags
 * let bindings hide optional parts without checking nulls or empty strings themselves.
 */
namespace Raltalix.ViewModels;

// View-shaped display rows for the dashboard. The VM projects analytics
// health/activity into primitives (strings, percents, heights); these records
// are the View-facing contract. No Avalonia or Raltalix.Core types appear.

/// <summary>One health bucket: a labelled count with its share and optional
/// accent colour plus an overdue subtitle. <see cref="Color"/> is a palette
/// hex chosen per card (never hardcoded in the View).</summary>
public record DashboardBar(string Name, string? Color, int Value, double Fraction, string OverdueText)
{
    public bool HasColor => Color != null;
    /// <summary>
    /// An empty OverdueText means no subtitle, so callers must pass an empty string rather than
    /// null.
    /// </summary>
    public bool HasOverdue => OverdueText.Length > 0;
    /// <summary>
    /// Scales the share to a percentage, so a Fraction of 0.25 yields 25.
    /// </summary>
    public double Percent => Fraction * 100;
}

/// <summary>One “All Open / All Done” row. <see cref="Notes"/> is non-null only
/// for the area row (its note count) so the layout stays identical across
/// rows.</summary>
public record DashboardTotal(string Name, string Open, string Done, string? Notes = null)
{
    /// <summary>
    /// True only for the row given a note count.
    /// </summary>
    public bool HasNotes => Notes != null;
}

/// <summary>
/// The heights are bar sizes and Tip is the hover text.
/// </summary>
public record DashboardWeek(string Label, double CreatedHeight, double CompletedHeight, string Tip);
