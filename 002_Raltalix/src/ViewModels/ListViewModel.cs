/*
 * Each optional list column works out the cell text and the sort value for a task card. A
 * ListColumnOption is one of the fixed columns or is built from a board field, with an Id that
 * joins the field's type and name. Text renders the cell, and SortValue returns a typed value so
 * that numbers, ratios and dates compare by value rather than as text. Both take a title lookup
 * that turns task ids into titles for the parent and dependency columns. ListColumnChoice pairs an
 * option with a selected flag and reports every toggle to its owner through a callback.
 */
namespace Raltalix.ViewModels;

using System.Globalization;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core;
using Raltalix.Core.Api;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using static Raltalix.Core.Localization.L;

/// <summary>Uma coluna opcional da lista.</summary>
public sealed record ListColumnOption(string Id, string Header, ListColumnKind Kind, string? FieldName = null, FieldType? FieldType = null)
{
    /// <summary>Coluna de um campo personalizado do quadro.</summary>
    public static ListColumnOption ForField(BoardField field) =>
        new($"field:{field.Type}:{field.Name}", field.Name, ListColumnKind.Field, field.Name, field.Type);

    /// <summary>As colunas que não vêm de um campo.</summary>
    public static IReadOnlyList<ListColumnOption> Fixed =>
    [
        new("assignee", T("Responsável"), ListColumnKind.Assignee),
        new("labels", T("Labels"), ListColumnKind.Labels),
        new("blockers", T("Depende de"), ListColumnKind.Blockers),
        new("parent", T("Tarefa mãe"), ListColumnKind.Parent),
        new("subtasks", T("Subtarefas"), ListColumnKind.Subtasks),
        new("checklist", T("Checklist"), ListColumnKind.Checklist),
        new("start", T("Início"), ListColumnKind.Start),
        new("created", T("Criada em"), ListColumnKind.Created),
        new("completed", T("Concluída em"), ListColumnKind.Completed),
    ];

    /// <summary>
    /// Matches the card's board field by both name and type and takes the first match, so two
    /// fields sharing a name but differing in type stay separate columns; a column with no matching
    /// field yields null.
    /// </summary>
    private BoardField? FieldOf(TaskCardViewModel card) =>
        card.BoardFields.FirstOrDefault(f => f.Name == this.FieldName && f.Type == this.FieldType);

    /// <summary>O texto da célula na linha, no formato do quadro.</summary>
    public string Text(TaskCardViewModel card, TaskTitleLookup titleOf) => this.Kind switch
    {
        ListColumnKind.Field =>
            FieldOf(card) is { } field ? FieldChip.Of(field, card.Task)?.Text ?? "" : "",
        ListColumnKind.Assignee => card.Assignee?.Name ?? "",
        ListColumnKind.Labels => string.Join(", ", card.Labels.Select(l => l.Name)),
        ListColumnKind.Blockers => string.Join(", ",
            card.Task.BlockedByIds.Select(id => titleOf(id)).OfType<string>()),
        ListColumnKind.Parent => card.Task.ParentTaskId is { } p ? titleOf(p) ?? "" : "",
        ListColumnKind.Subtasks => card.HasSubtasks ? card.SubtaskText : "",
        ListColumnKind.Checklist => card.HasChecklist ? card.ChecklistText : "",
        ListColumnKind.Start => card.Task.StartDate is { } s ? ShortDate(s) : "",
        ListColumnKind.Created => ShortDate(DateOnly.FromDateTime(card.Task.CreatedAt.ToLocalTime())),
        _ => card.CompletedOn is { } d ? ShortDate(d) : "",
    };

    /// <summary>O valor que a célula ordena, tipado pelo formato da coluna.</summary>
    public IComparable? SortValue(TaskCardViewModel card, TaskTitleLookup titleOf)
    {
        var task = card.Task;
        switch (this.Kind)
        {
            case ListColumnKind.Field:
                // A missing field, no stored value or an empty value all sort as null.
                if (FieldOf(card) is not { } field || !task.FieldValues.TryGetValue(field.Id, out var raw) || raw.Length == 0)
                    return null;
                // Number and Currency parse only the first space-separated token with invariant
                // culture, so "12.50 EUR" sorts as 12.50, and text that fails to parse gives null;
                // Check gives 1 only for "true" and 0 for anything else.
                return field.Type switch
                {
                    Core.Models.FieldType.Number or Core.Models.FieldType.Money =>
                        decimal.TryParse(raw.Split(' ')[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : null,
                    Core.Models.FieldType.Link => raw,
                    Core.Models.FieldType.Checkbox => raw == "true" ? 1 : 0,
                    _ => NullIfEmpty(Text(card, titleOf)),
                };
            case ListColumnKind.Subtasks:
                // Sorts by the fraction done rather than the shown text, so 3 of 4 gives 0.75 and
                // ranks above 1 of 2 at 0.5.
                return card.HasSubtasks ? (decimal)task.SubtaskDone / task.SubtaskTotal : null;
            case ListColumnKind.Checklist:
                return card.HasChecklist ? (decimal)task.ChecklistDone / task.ChecklistTotal : null;
            case ListColumnKind.Blockers:
                // A task with no blockers gives null instead of 0, so it sorts with the empty
                // cells.
                return task.BlockedByIds.Count > 0 ? task.BlockedByIds.Count : null;
            case ListColumnKind.Start:
                return task.StartDate;
            case ListColumnKind.Created:
                // Sorts by the full timestamp, so two tasks created on the same shown date still
                // keep their time order.
                return task.CreatedAt;
            case ListColumnKind.Completed:
                return task.CompletedAt;
            default:
                // Assignee, Labels and Parent sort by their cell text.
                return NullIfEmpty(this.Text(card, titleOf));
        }
    }

    /// <summary>
    /// Turns empty text into null, so blank cells compare as missing values and not as empty
    /// strings.
    /// </summary>
    private static string? NullIfEmpty(string text) => text.Length == 0 ? null : text;
}

/// <summary>A célula de uma coluna, já no formato dela na linha em causa.</summary>
public sealed record ListCell(string Text);

/// <summary>A coluna do cabeçalho, com a etiqueta no idioma actual.</summary>
public sealed record ListColumnHeader(ListColumnOption Option, string Text);

/// <summary>Uma coluna opcional no catálogo do <i>Colunas</i>: ligar ou desligar.</summary>
public partial class ListColumnChoice : ObservableObject
{
    /// <summary>
    /// The owner's callback, which receives this choice after each change of its selection.
    /// </summary>
    private readonly Action<ListColumnChoice> changed;

    public ListColumnChoice(ListColumnOption option, bool selected, Action<ListColumnChoice> changed)
    {
        this.changed = changed;
        this.Option = option;
        // Sets the backing field directly so that building the choice does not raise
        // OnIsSelectedChanged or call the callback.
        this._isSelected = selected;
    }

    public ListColumnOption Option { get; }

    public string Header => this.Option.Header;

    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// Runs only when the value really changes, passing this choice so the owner can tell which
    /// column was toggled.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => this.changed(this);
}
