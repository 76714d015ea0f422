// Destructive delete of private data: two deliberate steps — the regular confirmation,
// then an unmissable second "are you sure?" — since the data is gone for good.

using Raltalix.Core.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.Services;

/// <summary>
/// An extension on IDialogService, so callers ask for the two-step delete directly on their dialog
/// service.
/// </summary>
public static class DeleteConfirmation
{
	// True only if both steps are confirmed.
	public static async Task<bool> ConfirmDeleteAsync(
		this IDialogService dialogs, string message, string confirmText, string? title = null)
	{
		// A decline at the first step returns false at once, and the second dialog is never shown.
		if (!await dialogs.ConfirmAsync(message, confirmText, destructive: true, title)) return false;
		// The second step uses its own fixed text and button label and ignores the caller's title
		// and confirmText, so the final prompt is the same for every caller.
		return await dialogs.ConfirmAsync(T("Tem certeza? Depois de apagar, não tem como recuperar."),
			confirmText: T("Sim, apagar"), destructive: true);
	}
}
