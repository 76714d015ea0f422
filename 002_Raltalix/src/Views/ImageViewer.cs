/*
 * Overlays the anchor's window content with a dimmed full-size panel showing one picture until the
 * user dismisses it. Show builds the picture, caption and close button, then routes the button,
 * Escape and outside clicks to one local Close that removes the panel from the overlay layer. The
 * panel is added last and focused so its key handler receives Escape.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Core.Localization;

namespace Raltalix.Views;

public static class ImageViewer
{
#pragma warning disable MA0051
    public static void Show(Visual anchor, IImage image, string name)
    {
        var layer = OverlayLayer.GetOverlayLayer(anchor);
        // Without an overlay layer the call silently shows nothing.
        if (layer is null) return;

        // Uniform with DownOnly shrinks large pictures to fit with their aspect ratio kept, but
        // never enlarges small ones.
        var picture = new Image { Source = image, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
        AutomationProperties.SetName(picture, name);

        // Declared before Close so the closure can capture it; it is assigned before any handler
        // can run.
        Grid? overlay = null;

        void Close()
        {
            layer.Children.Remove(overlay!);
        }

        var closeBtn = new Button
        {
            Width                      = 40, Height = 40, MinHeight = 0,
            Padding                    = new Thickness(0),
            CornerRadius               = new CornerRadius(20),
            Background                 = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)),
            BorderThickness            = new Thickness(0),
            HorizontalAlignment        = HorizontalAlignment.Right,
            VerticalAlignment          = VerticalAlignment.Top,
            Margin                     = new Thickness(16),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment   = VerticalAlignment.Center,
            Content = new Avalonia.Controls.Shapes.Path
            {
                Data       = Geometry.Parse("M6,6 L18,18 M18,6 L6,18"),
                Stroke     = Brushes.White,
                StrokeThickness = 2,
                StrokeLineCap   = PenLineCap.Round,
                Width  = 14,
                Height = 14,
                Stretch = Stretch.Uniform
            }
        };
        ToolTip.SetTip(closeBtn, L.T("Fechar"));
        AutomationProperties.SetName(closeBtn, L.T("Fechar"));
        closeBtn.Click += (_, _) => Close();

        var nameLabel = new TextBlock
        {
            Text = name,
            Foreground = Brushes.White,
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16),
            TextTrimming = TextTrimming.CharacterEllipsis,
            IsVisible = !string.IsNullOrWhiteSpace(name)
        };

        overlay = new Grid
        {
            Background = new SolidColorBrush(Color.FromArgb(0xE6, 16, 18, 20)),
            Focusable = true,
            Children =
            {
                new Border
                {
                    // The 64 top and bottom padding keeps the picture clear of the 40-high button
                    // plus its 16 margin (56 in total) and of the caption.
                    Padding = new Thickness(24, 64),
                    Child = picture
                },
                nameLabel,
                closeBtn
            }
        };

        overlay.PointerPressed += (_, e) =>
        {
            // Presses on the backdrop, padding or caption close the viewer; presses on the picture
            // itself keep it open.
            if (!picture.IsPointerOver)
            {
                Close();
                e.Handled = true;
            }
        };
        overlay.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        };

        // The size is fixed at the layer's current bounds; a layer not laid out yet (it holds no
        // child) has none, and the window's client area is taken instead.
        var size = layer.Bounds.Width > 0 ? layer.Bounds.Size : TopLevel.GetTopLevel(anchor)?.ClientSize ?? default;
        overlay.Width = size.Width;
        overlay.Height = size.Height;

        layer.Children.Add(overlay);
        // The panel must hold focus for Escape to reach its KeyDown handler.
        overlay.Focus();
    }
}
