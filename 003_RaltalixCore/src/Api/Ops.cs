using System.Collections.Generic;

namespace Raltalix.Core.Api;

/// <summary>One stat card on an operations dashboard: a label, a figure, an
/// optional note and an optional accent.</summary>
public sealed record OpsStat(string Label, string Value, string? Note = null, string? Tone = null);

/// <summary>One bar of a mini bar chart.</summary>
public sealed record OpsBar(double Value, string Tip, string? Tone = null);

/// <summary>One step of a funnel.</summary>
public sealed record OpsStep(string Label, string Hint, string Value, string Percent, double Fraction);

/// <summary>One column of a data table, with a flag for numeric columns.</summary>
public sealed record OpsColumn(string Title, bool Numeric = false);

/// <summary>
/// One row of a data table: a cell per column, and an optional link for the row.
/// </summary>
public sealed record OpsRow(List<OpsCell> Cells, string? Link = null);

/// <summary>
/// One cell of a data table: a figure or a name, an optional small note,
/// an optional accent, and an optional heat value.
/// </summary>
public sealed record OpsCell(string Text, string? Note = null, string? Tone = null, double? Heat = null);

/// <summary>
/// One record in a key/value breakdown: a title, a secondary line, chips,
/// details and an optional link.
/// </summary>
public sealed record OpsItem(
    string Title,
    string Subtitle,
    List<OpsChip> Chips,
    List<OpsDetail> Details,
    string? Link = null);

/// <summary>A badge on a breakdown item.</summary>
public sealed record OpsChip(string Text, string? Tone = null);
