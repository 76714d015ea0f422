/*
 * The value typed for one custom field, as the bulk field editor and the task sheet hold it. Value
 * stays null until something is entered, and is kept as invariant text (FieldValues' format). A
 * person field offers People to choose from.
 */
using CommunityToolkit.Mvvm.ComponentModel;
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

    /// <summary>An editor holding <paramref name="current"/>; only a person field keeps the people.</summary>
    public static FieldEditor Create(BoardField field, string? current, IReadOnlyList<PersonChoice> people) =>
        new(field, current, field.Type == FieldType.Person ? people : []);
}
