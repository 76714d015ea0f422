/*
 * Builds the language list with the system option first, reads the saved choice and switches
 * languages. Choose asks through Dialogs only when the resolved target differs from the current
 * locale, and it calls revert when the user declines or the dialog fails. Apply saves the code,
 * sets L.DefaultLanguage again and raises Changed, so listeners refresh their text.
 */
using System.Globalization;
using Raltalix.Core.Localization;
using Raltalix.Services;

namespace Raltalix.Localization;

/// <summary>A language offered to the user; a null code follows the system.</summary>
public sealed record LanguageChoice(string? Code, string Name);

public static class AppLanguage
{
	public static event Action? Changed;

	public static IReadOnlyList<LanguageChoice> Choices
	{
		get
		{
			var choices = new List<LanguageChoice> { new(null, L.T("Igual ao sistema")) };
			choices.AddRange(L.Languages.Select(l => new LanguageChoice(l.Code, l.NativeName)));
			return choices.AsReadOnly();
		}
	}

	public static LanguageChoice Selected
	{
		get
		{
			var code = ClientSettings.Load().Language;
			// A saved code that is no longer offered falls back to the system entry.
			return Choices.FirstOrDefault(c => c.Code == code) ?? Choices[0];
		}
	}

	/// the app locale nearest to what the system says
	public static string FromSystem() => L.Resolve(CultureInfo.CurrentUICulture.Name);

	/// Reads the setting to start on its language, or the system's when none is set.
	public static void Initialize(ClientSettings settings) => L.DefaultLanguage = settings.Language is { } code ? L.Resolve(code) : FromSystem();

	/// Wired by App before any window is shown.
	public static IDialogService Dialogs { get; set; } = null!;

	/// <summary>Confirms before switching, then applies the choice.</summary>
	public static async void Choose(LanguageChoice choice, Action revert)
	{
		// Choosing what is already saved does nothing, and revert is not called.
		if (choice is null || ClientSettings.Load().Language == choice.Code)
			return;
		// resolved before applying, so the dialog can name the target language
		var target = choice.Code is { } code ? L.Resolve(code) : FromSystem();
		// With a Portuguese system and the app in Portuguese, picking "same as system" resolves to
		// the current locale, so the choice is saved without a dialog; it is also saved without
		// asking when Dialogs is unset.
		if (target != L.Current && Dialogs is { } dialogs)
		{
			var nativeName = L.Languages.FirstOrDefault(l => l.Code == target)?.NativeName ?? choice.Name;
			bool confirmed;
			try
			{
				confirmed = await dialogs.ConfirmAsync(L.T("Mudar o idioma do app para {0}?", nativeName), L.T("Mudar idioma"));
			}
			catch
			{
				// A failed dialog counts as a refusal, so the selection goes back and nothing is
				// saved.
				confirmed = false;
			}
			if (!confirmed)
			{
				revert();
				return;
			}
		}
		Apply(choice.Code);
	}

	/// Applies and saves a choice without asking.
	public static void Apply(string? code)
	{
		var settings = ClientSettings.Load();
		if (settings.Language == code)
			return;
		settings.Language = code;
		settings.Save();
		Initialize(settings);
		Changed?.Invoke();
	}
}
