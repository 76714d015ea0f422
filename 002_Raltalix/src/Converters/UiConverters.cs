/*
 * Static one-way converters from bool for XAML; the button label is translated through L.T each
 * time a binding converts its value, so it follows the current language at that moment.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using Raltalix.Core.Localization;

namespace Raltalix.Converters;

public static class UiConverters
{
	/// <summary>SemiBold when true, Normal otherwise.</summary>
	public static readonly IValueConverter SemiBoldIfTrue =
		new FuncValueConverter<bool, FontWeight>(value => value ? FontWeight.SemiBold : FontWeight.Normal);

	/// <summary>"Reopen" for a done task, "Complete" otherwise.</summary>
	public static readonly IValueConverter ReopenOrComplete =
		new FuncValueConverter<bool, string>(done => done ? L.T("Reabrir") : L.T("Concluir"));
}
