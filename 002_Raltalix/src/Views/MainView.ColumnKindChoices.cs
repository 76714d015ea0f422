/*
 * Builds, in code, the item templates for a column's kind list and its row of colour swatches.
 * Each item is a Button whose DataContext is one choice exposing IsSelected; the "selected" class,
 * the check mark's visibility and the kind name's weight all follow that flag. A click runs
 * SetKindCommand or SetColorCommand from the DataContext of the nearest ancestor
 * ItemsControl, passing the choice itself. BuildSwatchItemsPanel supplies the wrapping panel that
 * lays out the swatches.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Raltalix.Converters;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Returns a new RelativeSource on every access, so each binding gets its own instance that
    /// walks up to the nearest ItemsControl.
    /// </summary>
    private static RelativeSource ColumnItemsControl =>
        new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) };

    private Control BuildKindChoiceItem()
    {
        var button = new Button();
        button.Classes.Add("ghost");
        button.Classes.Add("kind-choice");
        button.BindClass("selected", new Binding("IsSelected"), null);
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.Margin = new Thickness(0, 0, 0, 2);
        button.Bind(Button.CommandProperty, new Binding("DataContext.SetKindCommand") { RelativeSource = ColumnItemsControl });
        // An empty path binds the item's own DataContext, so the command receives the whole
        // choice.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Bind(ToolTip.TipProperty, new Binding("Option.Hint"));

        var dock = new DockPanel();
        button.Content = dock;

        var check = new TextBlock();
        dock.Children.Add(check);
        // The check is added first and docked right, so the text stack added after it takes the
        // remaining width.
        DockPanel.SetDock(check, Dock.Right);
        check.Text = "✓";
        // Binding to the resource observable lets the tick follow the brush if the resource
        // changes.
        check.Bind(TextBlock.ForegroundProperty, check.GetResourceObservable("PrimaryBrush"));
        check.FontWeight = FontWeight.Bold;
        check.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));

        var texts = new StackPanel();
        dock.Children.Add(texts);
        texts.Spacing = 1;

        var name = new TextBlock();
        texts.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new Binding("Option.Label"));
        name.Bind(TextBlock.FontWeightProperty, new Binding("IsSelected") { Converter = UiConverters.SemiBoldIfTrue });

        var description = new TextBlock();
        texts.Children.Add(description);
        description.Classes.Add("meta");
        description.FontSize = 11;
        description.Bind(TextBlock.TextProperty, new Binding("Option.Hint"));
        description.TextWrapping = TextWrapping.Wrap;

        return button;
    }

    private static Panel BuildSwatchItemsPanel()
    {
        var panel = new WrapPanel();
        // Both spacings are set at Template priority, below any local value.
        panel.SetValue(WrapPanel.ItemSpacingProperty, 6d, BindingPriority.Template);
        panel.SetValue(WrapPanel.LineSpacingProperty, 6d, BindingPriority.Template);
        return panel;
    }

    private Control BuildSwatchItem()
    {
        var button = new Button();
        button.Classes.Add("swatch");
        button.BindClass("selected", new Binding("IsSelected"), null);
        // The converter is looked up once, when the item is built.
        button.Bind(Button.BackgroundProperty, new Binding("Color") { Converter = this.FindResource("HexToBrush") as IValueConverter });
        button.Bind(Button.CommandProperty, new Binding("DataContext.SetColorCommand") { RelativeSource = ColumnItemsControl });
        button.Bind(Button.CommandParameterProperty, new Binding());
        // The swatch shows no text besides the tick, so its hex value serves as its accessible
        // name.
        button.Bind(AutomationProperties.NameProperty, new Binding("Color"));

        var check = new TextBlock();
        button.Content = check;
        check.Text = "✓";
        check.Foreground = Brushes.White;
        check.FontWeight = FontWeight.Bold;
        check.FontSize = 12;
        check.HorizontalAlignment = HorizontalAlignment.Center;
        check.VerticalAlignment = VerticalAlignment.Center;
        check.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));

        return button;
    }
}
