/*
 * The app's mark, drawn to whatever size it is given: a rounded square in the primary colour with
 * three board columns of falling height, the first one ticked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Raltalix.Views;

public sealed class LogoMark : Control
{
    public override void Render(DrawingContext context)
    {
        var size = Math.Min(Bounds.Width, Bounds.Height);
        if (size <= 0) return;
        var primary = this.TryFindResource("PrimaryBrush", ActualThemeVariant, out var found) && found is IBrush brush
            ? brush
            : Brushes.RoyalBlue;
        context.DrawRectangle(primary, null, new Rect(0, 0, size, size), size * 0.22, size * 0.22);

        var unit = size / 16;
        var column = Brushes.White;
        context.DrawRectangle(column, null, new Rect(3 * unit, 3.5 * unit, 2.6 * unit, 9 * unit), unit * 0.6, unit * 0.6);
        context.DrawRectangle(column, null, new Rect(6.7 * unit, 3.5 * unit, 2.6 * unit, 6.5 * unit), unit * 0.6, unit * 0.6);
        context.DrawRectangle(column, null, new Rect(10.4 * unit, 3.5 * unit, 2.6 * unit, 4 * unit), unit * 0.6, unit * 0.6);
        var tick = new Pen(primary, unit * 0.7, lineCap: PenLineCap.Round);
        context.DrawLine(tick, new Point(3.6 * unit, 8 * unit), new Point(4.2 * unit, 8.7 * unit));
        context.DrawLine(tick, new Point(4.2 * unit, 8.7 * unit), new Point(5.1 * unit, 7.2 * unit));
    }
}
