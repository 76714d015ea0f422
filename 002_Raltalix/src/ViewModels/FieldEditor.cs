/*
 * The value typed for one custom field, as the bulk field editor and the task sheet hold it. Value
 * stays null until something is entered and holds invariant text (FieldValues' format), but a
 * number or money field's number as typed, in the app language's format, which TryKept gives back
 * as invariant text. A person field offers People to choose from.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.ViewModels;

public partial class FieldEditor : ObservableObject
{
    [ObservableProperty] private string? _value;

    private FieldEditor(BoardField field, string? value, IReadOnlyList<PersonChoice> people)
    {
        Field = field;
        _value = value;
        People = people;
    }

    public BoardField Field { get; }

    public IReadOnlyList<PersonChoice> People { get; }

    /// <summary>
    /// An editor holding <paramref name="current"/>, a number or money field's number in the app
    /// language's format; only a person field keeps the people.
    /// </summary>
    public static FieldEditor Create(BoardField field, string? current, IReadOnlyList<PersonChoice> people) =>
        new(field, IsNumber(field) && decimal.TryParse(current, NumberStyles.Number, CultureInfo.InvariantCulture, out var number)
            ? number.ToString(L.Culture(L.Current)) : current, field.Type == FieldType.Person ? people : []);

    /// <summary>
    /// The value to keep: a number or money field's typed number read in the app language's format
    /// and written as invariant text; false when what was typed is not a number.
    /// </summary>
    public bool TryKept(out string kept)
    {
        kept = Value?.Trim() ?? string.Empty;
        if (kept.Length == 0 || !IsNumber(Field)) return true;
        if (!decimal.TryParse(kept, NumberStyles.Number, L.Culture(L.Current), out var number)) return false;
        kept = number.ToString(CultureInfo.InvariantCulture);
        return true;
    }

    private static bool IsNumber(BoardField field) => field.Type is FieldType.Number or FieldType.Money;
}
