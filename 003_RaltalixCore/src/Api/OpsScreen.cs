/*
 * Immutable records describe one screen: OpsScreen holds its filters, search box and a list of
 * OpsBlock values.
 */
using System.Collections.Generic;

namespace Raltalix.Core.Api;

/// <summary>
/// Back is null unless passed; record equality compares the list members by reference, not by their
/// contents.
/// </summary>
public sealed record OpsScreen(
    string Path,
    string Title,
    string Note,
    List<OpsFilter> Filters,
    OpsSearch Search,
    List<OpsBlock> Blocks,
    string? Back = null);

public sealed record OpsFilter(string Name, string Value, List<OpsOption> Options);

public sealed record OpsOption(string Value, string Label);

public sealed record OpsSearch(string Name, string Value, string Placeholder);

public sealed record OpsBlock
{
    /// <summary>
    /// Only Kind must be set in an object initializer; every other member stays null when omitted.
    /// </summary>
    public required string Kind { get; init; }
    public string Title { get; init; }
    public string Note { get; init; }
    public string Tone { get; init; }
    public List<OpsStat> Stats { get; init; }
    public List<OpsBar> Bars { get; init; }
    public string AxisStart { get; init; }
    public string AxisEnd { get; init; }
    public List<OpsStep> Steps { get; init; }
    public List<OpsColumn> Columns { get; init; }
    public List<OpsRow> Rows { get; init; }
    public List<OpsItem> Items { get; init; }
    public List<OpsDetail> Details { get; init; }
    public List<OpsAction> Actions { get; init; }
    public string Empty { get; init; }
}
