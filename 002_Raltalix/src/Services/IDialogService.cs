/*
 * The in-app dialogs the view models ask for: a confirmation, a notice and a choice among options.
 * The shell implements it by showing a DialogViewModel over the current screen.
 */
namespace Raltalix.Services;

public interface IDialogService
{
	/// <summary>True when the person confirms; destructive gives the confirm button the danger look.</summary>
	Task<bool> ConfirmAsync(string message, string confirmText, bool destructive = false, string? title = null);

	/// <summary>A message with only an OK button, and an optional detail line below it.</summary>
	Task AlertAsync(string message, string? detail = null);

	/// <summary>The index of the chosen option, or null when the dialog is cancelled.</summary>
	Task<int?> ChooseAsync(string title, string message, IReadOnlyList<string> options, string confirmText);
}
