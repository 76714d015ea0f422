/*
 * One view model serves confirm, prompt and choice dialogs. The init-only properties set at
 * creation pick the mode, and the Has flags tell the view which parts to show. The caller awaits
 * Result: Confirm completes it with the chosen index as text, the typed input, or an empty string,
 * and Cancel completes it with null.
 */
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;

using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

/// <summary>
/// An in-app dialog: a message and OK/Cancel (a native window would break the immersive window).
///
/// <para>
/// The task result and the OK/Cancel close convention are UI-agnostic; the view that renders
/// this dialog binds to these members.
/// </para>
/// </summary>
public partial class DialogViewModel : ViewModelBase
{
    /// <summary>
    /// Both commands use TrySetResult, so only the first Confirm or Cancel counts and later clicks
    /// are ignored.
    /// </summary>
    private readonly TaskCompletionSource<string> _result = new();

    /// <summary>Completes with null if the user cancels.</summary>
    public Task<string> Result => _result.Task;

    public required string Message { get; init; }

    public string Title { get; init; }

    public string ConfirmText { get; init; } = T("OK");

    public string CancelText { get; init; } = T("Cancelar");

    public bool IsDanger { get; init; }

    public string InputPlaceholder { get; init; }

    /// <summary>
    /// Giving a placeholder is what turns the dialog into a prompt.
    /// </summary>
    public bool HasInput => InputPlaceholder is not null;

    /// <summary>
    /// A null CancelText leaves a dialog with only the confirm button.
    /// </summary>
    public bool HasCancel => CancelText is not null;

    /// <summary>Shown only when there is a title: the full width must be two lines, not three.</summary>
    public bool HasTitle => Title is not null;

    /// <summary>An optional extra line below the message, with details.</summary>
    public string Detail { get; init; }

    public bool HasDetail => Detail is not null;

    /// <summary>
    /// Non-null: the dialog shows a choice, confirming picks an index into it. The confirmation returns the
    /// number as text, and the caller reads it back as the index, so the choice is
    /// the same whatever the language of the list.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> Options { get; init; }

    public bool HasOptions => Options is not null;

    /// <summary>-1 until the user picks something: Confirm stays off so nothing answers for them.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    private int _selectedOption = -1;

    /// <summary>
    /// Without options Confirm is always enabled; with options it needs a selection of 0 or more,
    /// re-queried whenever SelectedOption changes.
    /// </summary>
    private bool CanConfirm() => !HasOptions || SelectedOption >= 0;

    /// <summary>The text box content, when the dialog is a prompt (e.g. the column name when creating one).</summary>
    [ObservableProperty]
    private string _input = string.Empty;

    /// <summary>
    /// Options take precedence over input; a plain confirm yields an empty string, still distinct
    /// from the null of cancel. Picking the third option returns "2".
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        // The index as text keeps the contract of Result (string or null): null still means cancel, and the
        // prompt's value is not turned into a number.
        _result.TrySetResult(HasOptions ? SelectedOption.ToString(CultureInfo.InvariantCulture) : HasInput ? Input : string.Empty);
    }

    [RelayCommand]
    private void Cancel()
    {
        // Null is the only cancel signal the caller sees.
        _result.TrySetResult(null);
    }

}
