/*
 * Converts a DateTimeOffset to its calendar date as a DateTime and back again, dropping the time
 * of day; any other input gives null.
 */
using Avalonia.Data.Converters;

namespace Raltalix.Converters;

public sealed class DateOffsetConverter : IValueConverter
{
	public static readonly DateOffsetConverter Instance = new();

	public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		=> value is DateTimeOffset dto ? dto.Date : null;

	public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		=> value is DateTime dt ? new DateTimeOffset(dt.Date) : null;
}
