/*
 * Holds the editable state of one board field, with change notifications for binding: its name,
 * type, card visibility, currency and option list. From copies a stored BoardField in, and ToField
 * writes a new one back. Choosing the list type on a field with no options seeds a first option.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

public partial class EditableField : ObservableObject
{
    public Guid Id { get; init; }

    [ObservableProperty] private string _name = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSelect), nameof(IsMoney))]
    private FieldTypeOption _selectedType = Types[0];

    [ObservableProperty] private CurrencyOption _selectedCurrency = Currencies[0];

    /// <summary>When true, the field shows on every card of the board.</summary>
    [ObservableProperty] private bool _showOnCard;

    public ObservableCollection<EditableOption> Options { get; } = [];

    /// <summary>
    /// Built anew on every read, so each access yields fresh option objects, with labels passed
    /// through L.T.
    /// </summary>
    public static IReadOnlyList<FieldTypeOption> Types =>
    [
        new(FieldType.Text, L.T("Texto")),
        new(FieldType.Number, L.T("Número")),
        new(FieldType.Money, L.T("Dinheiro")),
        new(FieldType.Date, L.T("Data")),
        new(FieldType.Checkbox, L.T("Caixa sim/não")),
        new(FieldType.Select, L.T("Lista de opções")),
        new(FieldType.Link, L.T("Link")),
        new(FieldType.Person, L.T("Pessoa")),
    ];

    public static IReadOnlyList<CurrencyOption> Currencies =>
        FieldValues.Currencies.Select(c => new CurrencyOption(c.Code, $"{c.Code} ({c.Symbol})")).ToList();

    public bool IsSelect => SelectedType.Type == FieldType.Select;
    public bool IsMoney => SelectedType.Type == FieldType.Money;

    /// <summary>
    /// Gives a list field a starting option so it never begins empty, and keeps existing options
    /// when the type is switched away and back.
    /// </summary>
    partial void OnSelectedTypeChanged(FieldTypeOption value)
    {
        if (value.Type == FieldType.Select && Options.Count == 0) AddOption();
    }

    [RelayCommand]
    private void AddOption()
    {
        // Name and colour follow the count before adding: on an empty list the first option is
        // "Opção 1" in palette colour 0, and colours wrap around once the palette is used up.
        Options.Add(new EditableOption
        {
            Name = L.T("Opção {0}", Options.Count + 1),
            Color = ColorPalette.Colors[Options.Count % ColorPalette.Colors.Count],
        });
    }

    [RelayCommand]
    private void RemoveOption(EditableOption? option)
    {
        if (option != null) Options.Remove(option);
    }

    public static EditableField From(BoardField field)
    {
        var editable = new EditableField
        {
            Id = field.Id,
            Name = field.Name,
            ShowOnCard = field.ShowOnCard,
            SelectedCurrency = Currencies.FirstOrDefault(c => c.Code == field.Currency) ?? Currencies[0],
        };
        foreach (var o in field.Options)
            editable.Options.Add(new EditableOption { Id = o.Id, Name = o.Name, Color = o.Color });
        // Set after the options are copied, so the change hook adds a starter option only to a
        // list field stored with none. First throws if the stored type is not listed.
        editable.SelectedType = Types.First(t => t.Type == field.Type);
        return editable;
    }

    /// <summary>
    /// Currency is kept only for money fields and options only for list fields, so values edited
    /// under another type are dropped.
    /// </summary>
    public BoardField ToField() => new()
    {
        Id = Id,
        Name = Name,
        Type = SelectedType.Type,
        ShowOnCard = ShowOnCard,
        Currency = IsMoney ? SelectedCurrency.Code : null,
        Options = IsSelect
            ? Options.Select(o => new FieldOption(o.Id, o.Name, o.Color)).ToList()
            : [],
    };
}
