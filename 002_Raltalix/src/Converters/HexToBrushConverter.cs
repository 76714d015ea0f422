/*
 * Turns a color string into a new SolidColorBrush. It returns one shared gray brush when the value
 * is not a string or Color.TryParse rejects it, such as null or an unparsable string. ConvertBack
 * throws, so bindings must be one-way.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System.Globalization;

namespace Raltalix.Converters
{
    public class HexToBrushConverter : IValueConverter
    {
        public static readonly HexToBrushConverter Instance = new();
        // A gray chip for a missing or invalid color, rather than black.
        private static readonly IBrush Fallback = new SolidColorBrush(Color.Parse("#5B5F66"));

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string hex || !Color.TryParse(hex, out var color))
                return Fallback;

            // A new brush is created for each conversion, so brushes are not shared between
            // bindings.
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
