/*
 * Runs bulk edits on the selected tasks by routing each command through RunBulkAsync. Each command
 * passes a per-task action, called on `l`, together with a message. Archive and delete also pass
 * prompt texts. Custom-field edits take a value staged by the view. The Prepare commands run first
 * to refresh the field targets and reset the staged inputs. The Apply command then reads those
 * inputs, checks them, and sends one value to every task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class MainViewModel : ViewModelBase, IColumnEditor, ITaskActions
{
    private static readonly TimeSpan UnreadPollInterval = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan ToastDuration = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan SyncRetryInterval = TimeSpan.FromSeconds(20);

    private static readonly ClientSettings ViewSettings = ClientSettings.Load();

    private static readonly Guid SharedGroupId = new("5a4ed000-0000-0000-0000-000000000001");
    private static readonly TimeSpan ChangeDelay = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan NoticeDuration = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan WidgetInterval = TimeSpan.FromSeconds(30);

    // The bulk commands below are a repeat from another version of the ones in MainViewModel.cs
    // and are not built: nothing defines MAIN_BULK_REPEAT (see the README).
#if MAIN_BULK_REPEAT
    /// <summary>
    /// Every command passes RunBulkAsync four arguments in the same order: a first argument, a
    /// second argument, a message builder that ignores its input, and the per-task action.
    /// Non-destructive commands pass `_noop` and `null!` for the first two.
    /// </summary>
    [RelayCommand] private async Task BulkAddLabelAsync(Label? label) => await RunBulkAsync(_noop, null!, _ => L.T("Etiqueta \"{0}\" adicionada", label?.Name), l => l.AddLabelAsync(label!.Id));
    [RelayCommand] private async Task BulkRemoveLabelAsync(Label? label) => await RunBulkAsync(_noop, null!, _ => L.T("Etiqueta \"{0}\" removida", label?.Name), l => l.RemoveLabelAsync(label!.Id));
    /// <summary>
    /// A null person or one flagged `IsNone` sends null to `AssignPersonAsync` and selects the
    /// cleared-assignees message instead of the named one.
    /// </summary>
    [RelayCommand] private async Task BulkAssignAsync(PersonChoice? person) => await RunBulkAsync(_noop, null!, _ => person is null || person.IsNone ? L.T("Responsáveis limpos") : L.T("\"{0}\" atribuído", person.Name), l => l.AssignPersonAsync(person is null || person.IsNone ? null : person.Id));
    [RelayCommand] private async Task BulkClearDueAsync() => await RunBulkAsync(_noop, null!, _ => L.T("Data limpa"), l => l.SetDueDateAsync(null));
    /// <summary>
    /// The preset's `Moment` is computed from `DateTime.UtcNow` each time the action lambda runs,
    /// not once when the command starts.
    /// </summary>
    [RelayCommand] private async Task BulkSnoozeAsync(SnoozeOption option) => await RunBulkAsync(_noop, null!, _ => L.T("Lembrete em {0}", option.Label), l => l.SetRemindAtAsync(option.Preset.Moment(DateTime.UtcNow)));
    /// <summary>
    /// `DateOnly.FromDateTime` keeps only the calendar day, so a picked value at 23:30 loses its
    /// time. A null value clears the due date.
    /// </summary>
    [RelayCommand] private async Task BulkSetDueAsync(DateTime? value) => await RunBulkAsync(_noop, null!, _ => Loc.D(value), l => l.SetDueDateAsync(value is null ? null : DateOnly.FromDateTime(value.Value)));
    [RelayCommand] private async Task BulkDuplicateAsync(BoardColumn? column) => await RunBulkAsync(_noop, null!, _ => L.T("Duplicada"), l => l.DuplicateAsync(column?.Id));
    [RelayCommand] private async Task BulkSetParentAsync(TaskCardViewModel? parent) => await RunBulkAsync(_noop, null!, _ => parent is null ? L.T("Superior removida") : L.T("Subtarefa de \"{0}\"", parent.Title), l => l.SetParentAsync(parent?.Task.Id));
    [RelayCommand] private async Task BulkAddBlockerAsync(TaskCardViewModel? other) => await RunBulkAsync(_noop, null!, _ => L.T("Bloqueada por \"{0}\"", other?.Title ?? ""), l => l.AddBlockerAsync(other!.Task.Id));
    /// <summary>
    /// Archive and delete pass prompt texts containing a `{0}` slot, plus a second text, where the
    /// other commands pass `_noop` and `null!`.
    /// </summary>
    [RelayCommand] private async Task BulkArchiveAsync() => await RunBulkAsync(L.T("Arquivar {0} tarefas?"), L.T("Arquivada"), _ => L.T("Arquivadas"), l => l.ArchiveAsync());
    [RelayCommand] private async Task BulkDeleteAsync() => await RunBulkAsync(L.T("Remover {0} tarefas?"), L.T("Removida"), _ => L.T("Removidas"), l => l.DeleteAsync());

    /// <summary>
    /// Resets all three staged inputs after refreshing the targets, so no value left from an
    /// earlier edit is applied by mistake.
    /// </summary>
    [RelayCommand] private async Task PrepareBulkFieldsAsync() { await PopulateFieldTargetsAsync(); BulkFieldValue = ""; BulkFieldValueBool = false; BulkFieldValueDate = null; }

    /// <summary>Applies the staged value to the choice, as a bulk edit.</summary>
    [RelayCommand]
    private async Task ApplyBulkFieldsAsync()
    {
        // Nothing is applied in the archive view or when no field target is selected.
        if (ArchiveView || SelectedFieldTarget is not { } target) return;

        // Only the input matching the field's type is read. A number that `decimal.TryParse`
        // rejects, such as "abc", becomes null, and an unlisted type yields null.
        object? value = target.Field.Type switch
        {
            FieldType.List => BulkFieldValue.Trim(),
            FieldType.Number => decimal.TryParse(BulkFieldValue, out var n) ? n : null,
            FieldType.Date => BulkFieldValueDate is null ? null : DateOnly.FromDateTime(BulkFieldValueDate.Value),
            FieldType.Bool => BulkFieldValueBool,
            _ => null,
        };
        // Blank list text, an unparsable number or a missing date stops the command before any
        // request is made. A Bool value always passes this check.
        if (target.Field.Type == FieldType.List && string.IsNullOrEmpty((string?)value)) return;
        if (target.Field.Type == FieldType.Number && value is null) return;
        if (target.Field.Type == FieldType.Date && value is null) return;

        await RunBulkAsync(_noop, null!, _ => L.T("Campo atualizado"), l => l.SetFieldAsync(target.Field.Id, value));
    }

    /// <summary>
    /// Builds the bulk picker from `_people`, leaving out the `IsNone` entry so no "none" choice
    /// appears, and clears any earlier selection.
    /// </summary>
    [RelayCommand]
    private async Task PrepareBulkPeopleAsync() { await PopulateFieldTargetsAsync(); BulkPeople = _people.Where(p => !p.IsNone).Select(p => new PersonChoice(p.Id, p.Name)).ToList(); SelectedBulkPerson = null; }
#endif
}
