/*
 * Builds parts of the main view in code rather than markup: a progress row and item templates for
 * label and field chips. Each builder creates new controls and binds them by property name, so
 * they show whatever item becomes their data context. Hex colour strings become brushes through
 * the "HexToBrush" resource converter. Theme brushes are bound as resource observables, so they
 * follow later resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.ViewModels;
using LabelModel = Raltalix.Core.Models.Label;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private Control BuildProgressRow()
    {
        // If no resource has this key, the lookup gives null and the colour binding runs without a
        // converter.
        var hexToBrush = (IValueConverter?)this.FindResource("HexToBrush");

        var percent = new TextBlock();
        DockPanel.SetDock(percent, Dock.Right);
        percent.Classes.Add("mono");
        percent.Bind(TextBlock.TextProperty, new Binding("ProgressText"));

        var error = new TextBlock { Margin = new Thickness(0, 0, 8, 0) };
        DockPanel.SetDock(error, Dock.Right);
        error.Classes.Add("meta");
        error.Classes.Add("danger");
        error.Bind(TextBlock.TextProperty, new Binding("ErrorText"));
        error.Bind(Visual.IsVisibleProperty, new Binding("HasError"));

        var dot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        dot.Bind(Visual.IsVisibleProperty, new Binding("HasColor"));
        dot.Bind(Shape.FillProperty, new Binding("ColorHex") { Converter = hexToBrush });

        var title = new TextBlock
        {
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children = { dot, title }
        };

        // Docked children take the right edge in order: the percentage sits at the far right and
        // the error note to its left. The header, added last, fills the remaining width, and its
        // title trims with an ellipsis when space runs out.
        var dock = new DockPanel
        {
            Children = { percent, error, header }
        };

        // With Maximum at 100, Progress is read as a percentage, so a value of 42 fills 42% of the
        // bar.
        var progress = new ProgressBar
        {
            Maximum = 100,
            Height = 6,
            MinHeight = 6,
            CornerRadius = new CornerRadius(3)
        };
        progress.Bind(ProgressBar.ValueProperty, new Binding("Progress"));
        // Bound as an observable rather than read once, so the bar's colours change when the
        // resources change.
        progress.Bind(ProgressBar.ForegroundProperty, progress.GetResourceObservable("PrimaryBrush"));
        progress.Bind(ProgressBar.BackgroundProperty, progress.GetResourceObservable("SubtleBrush"));

        return new StackPanel
        {
            Spacing = 4,
            Margin = new Thickness(0, 0, 0, 8),
            Children = { dock, progress }
        };
    }

    /// <summary>
    /// Both template arguments are ignored, and the chip binds to the Label through the data
    /// context it inherits.
    /// </summary>
    private IDataTemplate CreateLabelTemplate() =>
        new FuncDataTemplate<LabelModel>((_, _) => BuildLabelChip());

    private Control BuildLabelChip()
    {
        var hexToBrush = (IValueConverter?)this.FindResource("HexToBrush");

        var dot = new Ellipse
        {
            Width = 7,
            Height = 7,
            VerticalAlignment = VerticalAlignment.Center
        };
        dot.Bind(Shape.FillProperty, new Binding("Color") { Converter = hexToBrush });

        var name = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.Medium
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("MutedBrush"));

        var chip = new Border
        {
            Margin = new Thickness(0, 0, 6, 6),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Children = { dot, name }
            }
        };
        // The look of the chip comes from styles matching these two classes.
        chip.Classes.Add("chip");
        chip.Classes.Add("outline");
        return chip;
    }

    /// <summary>
    /// Field chips follow the same pattern for FieldChip items.
    /// </summary>
    private IDataTemplate CreateFieldChipTemplate() =>
        new FuncDataTemplate<FieldChip>((_, _) => (Control)Builders.BuildFieldChip(Services));
}
