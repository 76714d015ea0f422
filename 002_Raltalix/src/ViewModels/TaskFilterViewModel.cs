/*
 * Provides the building blocks of the task filter. Each FilterOption carries the ids or
 * field-value pairs it matches and calls back its owner whenever its selection flips.
 * FilterSection groups options under an optional title.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

/// <summary>
/// One selectable filter entry.
/// </summary>
public partial class FilterOption : ObservableObject
{
    private readonly Action _changed;

    public FilterOption(string group, string key, string name, string? color, Action changed)
    {
        _changed = changed;
        Group = group;
        Key = key;
        Name = name;
        Color = color;
        Ids = new HashSet<Guid>();
        FieldValues = new HashSet<(Guid Field, string Value)>();
    }

    public string Group { get; }
    public string Key { get; }
    public string Name { get; }
    public string? Color { get; }
    public bool HasColor => Color != null;
    public HashSet<Guid> Ids { get; }
    public HashSet<(Guid Field, string Value)> FieldValues { get; }
    public string? FieldKey { get; init; }

    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// The owner's callback runs on every real selection change, both on and off. The generated
    /// setter skips it when the value is assigned unchanged.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => _changed();
}

/// <summary>
/// Filterable attribute: section title + flat options.
/// </summary>
public record FilterSection(string? Title, IReadOnlyList<FilterOption> Options)
{
    public bool HasTitle => Title != null;
}
