using Avalonia.Data.Converters;

namespace Raltalix.Converters
{
    /// <summary>
    /// Shows a DateTime as local time, formatted with the binding's culture.
    /// </summary>
    public class UtcToLocalTimeConverter : IValueConverter
    {
        public static readonly UtcToLocalTimeConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not DateTime dt)
                return null;

            // The value is taken as UTC whatever its Kind; for example, 12:00 with a +01:00 system
            // offset shows as 13:00.
            var utc = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            var local = utc.ToLocalTime();
            // The converter parameter is the format string; without one, "g" gives the short date
            // and short time.
            return local.ToString(parameter as string ?? "g", culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
