/*
 * Holds editable copies of a board's columns, labels and custom fields in three observable
 * collections, and exposes commands that add, remove and reorder their items. Removing an item
 * whose Id is not empty first waits for a confirmation dialog from the injected dialog service. An
 * item with an empty Id is removed at once. Reordering moves an item one slot within its own
 * collection and does nothing at either end. Moving a column to another board is a hook that
 * derived classes can override.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>
/// Columns/labels/fields structure editor.
/// </summary>
public abstract partial class BoardStructureViewModel : SheetViewModel
{
    [ObservableProperty] private string? _errorMessage;

    protected BoardStructureViewModel(IDialogService dialogs)
    {
        Dialogs = dialogs;
        Columns = new ObservableCollection<EditableColumn>();
        Labels = new ObservableCollection<EditableLabel>();
        Fields = new ObservableCollection<EditableField>();
    }

    protected IDialogService Dialogs { get; }

    public ObservableCollection<EditableColumn> Columns { get; }
    public ObservableCollection<EditableLabel> Labels { get; }
    public ObservableCollection<EditableField> Fields { get; }

    public virtual string ColumnsHint =>
        L.T("A ordem aqui é a do kanban. Tarefas de colunas removidas vão para a primeira. "
        + "Colunas concluídas não contam como atrasadas.");

    /// <summary>
    /// Defaults to false, paired with the no-op move hook below; a derived class overrides both to
    /// make MoveColumnAsync do anything.
    /// </summary>
    public virtual bool CanMoveColumns => false;

    protected virtual Task MoveColumnToOtherBoardAsync(EditableColumn column) => Task.CompletedTask;

    [RelayCommand] private Task MoveColumnAsync(EditableColumn column) => MoveColumnToOtherBoardAsync(column);

    [RelayCommand]
    private void AddField()
    {
        // Preselects the currency whose Code matches FieldValues.CurrencyFor for the current
        // language, falling back to the first entry, so Currencies must not be empty.
        Fields.Add(new EditableField
        {
            Name = L.T("Novo campo"),
            SelectedCurrency = EditableField.Currencies.FirstOrDefault(
                c => c.Code == Core.Services.FieldValues.CurrencyFor(Core.Localization.L.Current))
                ?? EditableField.Currencies[0],
        });
    }

    [RelayCommand]
    private async Task RemoveFieldAsync(EditableField field)
    {
        // A brand-new field isn't stored anywhere yet, so it goes without asking.
        if (field.Id != System.Guid.Empty
            && !await DeleteConfirmation.ConfirmDeleteAsync(
                Dialogs, L.T("Excluir o campo \"{0}\"? O valor dele sai de todas as tarefas quando você salvar.", field.Name), L.T("Excluir")))
        {
            return;
        }

        Fields.Remove(field);
    }

    /// <summary>
    /// A null item, or one not in Fields, leaves the order unchanged (see MoveUp).
    /// </summary>
    [RelayCommand] private void MoveFieldUp(EditableField? field) => MoveUp(Fields, field);
    [RelayCommand] private void MoveFieldDown(EditableField? field) => MoveDown(Fields, field);

    [RelayCommand]
    private void AddColumn() => Columns.Add(new EditableColumn { Name = L.T("Nova coluna") });

    [RelayCommand]
    private async Task RemoveColumnAsync(EditableColumn column)
    {
        // This command always keeps at least one column: with a single column left it returns
        // without asking.
        if (Columns.Count <= 1)
        {
            return;
        }

        // As with fields, an empty Id is removed without a dialog; a declined confirmation keeps
        // the column.
        if (column.Id != System.Guid.Empty
            && !await DeleteConfirmation.ConfirmDeleteAsync(
                Dialogs, L.T("Excluir a coluna \"{0}\"? As tarefas dela vão para a primeira coluna quando você salvar.", column.Name), L.T("Excluir")))
        {
            return;
        }

        Columns.Remove(column);
    }

    [RelayCommand] private void MoveColumnUp(EditableColumn? column) => MoveUp(Columns, column);
    [RelayCommand] private void MoveColumnDown(EditableColumn? column) => MoveDown(Columns, column);

    [RelayCommand]
    private void AddLabel() => Labels.Add(new EditableLabel
    {
        Name = L.T("Nova label"),
        Color = ColorPalette.Colors[Labels.Count % ColorPalette.Colors.Count],
    });

    [RelayCommand]
    private async Task RemoveLabelAsync(EditableLabel label)
    {
        // Same confirmation rule as fields and columns: only labels with a non-empty Id trigger
        // the dialog.
        if (label.Id != System.Guid.Empty
            && !await DeleteConfirmation.ConfirmDeleteAsync(
                Dialogs, L.T("Excluir a label \"{0}\"? Ela sai de todas as tarefas quando você salvar.", label.Name), L.T("Excluir")))
        {
            return;
        }

        Labels.Remove(label);
    }

    private static void MoveUp<T>(ObservableCollection<T> items, T? item)
    {
        // IndexOf gives -1 for null or an item not in the list, and the check below ignores both
        // that and index 0.
        var index = items.IndexOf(item!);
        if (index > 0)
        {
            items.Move(index, index - 1);
        }
    }

    private static void MoveDown<T>(ObservableCollection<T> items, T? item)
    {
        var index = items.IndexOf(item!);
        // Leaves -1 and the last index alone. For example, with three items, index 2 does not
        // move.
        if (index >= 0 && index < items.Count - 1)
        {
            items.Move(index, index + 1);
        }
    }
}
