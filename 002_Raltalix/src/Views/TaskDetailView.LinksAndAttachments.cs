/*
 * Builds in code the controls that the task detail view shows for its list items: a clickable
 * linked-task row, a wrapping attachment panel, a removable attachment chip and a trimmed option
 * label. Child controls bind to the item in their own DataContext, such as Title, ColorHex,
 * Name or Size. Commands are instead reached on the enclosing UserControl's DataContext
 * through ViewModelBinding. Brushes and icon geometries are looked up from this view's resources,
 * so the row and chip builders depend on those resource keys being reachable from here.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    /// <summary>
    /// Walks up to the nearest ancestor UserControl and reads path from its DataContext, so a
    /// control whose own DataContext is a list item can still reach the screen's commands; for
    /// example "OpenTaskCommand" becomes "DataContext.OpenTaskCommand" on that ancestor.
    /// </summary>
    private static Binding ViewModelBinding(string path)
    {
        return new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        };
    }

    private static void SetLocalized(Control target, AvaloniaProperty property, string key)
    {
        // The markup extension is called directly with a null service provider; a returned binding
        // is attached so the value can keep updating, and any other result is set once as a plain
        // value.
        object value = new TExtension(key).ProvideValue(null!);
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }

    private Button CreateLinkedTaskRow()
    {
        var row = new Button
        {
            Margin = new Thickness(0, 0, 0, 4)
        };
        row.Classes.Add("row");
        row.Bind(Button.CommandProperty, ViewModelBinding("OpenTaskCommand"));
        // An empty binding passes the row's own DataContext, the linked task item, as the command
        // parameter.
        row.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(4, 6, 4, 6)
        };
        row.Content = grid;

        var dot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        // If "HexToBrush" is missing or is not an IValueConverter, the cast gives null and
        // ColorHex is bound without conversion.
        dot.Bind(Shape.FillProperty, new Binding("ColorHex")
        {
            Converter = this.FindResource("HexToBrush") as IValueConverter
        });
        grid.Children.Add(dot);

        var title = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Classes.Add("body");
        // Adds or removes the "done" style class on the title as IsDone changes.
        title.BindClass("done", new Binding("IsDone"), null);
        grid.Children.Add(title);

        var meta = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(meta, 2);
        meta.Classes.Add("meta");
        meta.Bind(TextBlock.TextProperty, new Binding("DueText"));
        grid.Children.Add(meta);

        return row;
    }

    private static Panel CreateAttachmentPanel()
    {
        return new WrapPanel();
    }

    private Border CreateAttachmentChip()
    {
        var chip = new Border
        {
            Padding = new Thickness(10, 2, 4, 2),
            Margin = new Thickness(0, 0, 6, 6)
        };
        chip.Classes.Add("chip");
        chip.Classes.Add("outline");

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        chip.Child = content;

        // If the paperclip resource is absent, the as-cast yields null and the path draws nothing.
        var clip = new Path
        {
            Data = this.FindResource("IconPaperclip") as Geometry,
            Width = 14,
            Height = 14,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center
        };
        clip.Classes.Add("icon");
        content.Children.Add(clip);

        var name = new TextBlock
        {
            FontSize = 12,
            MaxWidth = 200,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        content.Children.Add(name);

        var size = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        size.Classes.Add("meta");
        size.Bind(TextBlock.TextProperty, new Binding("Size"));
        content.Children.Add(size);

        var remove = new Button
        {
            Width = 24,
            Height = 24,
            MinHeight = 24,
            Padding = new Thickness(0)
        };
        remove.Classes.Add("icon");
        // The tooltip and the accessible name use the same key, so screen readers announce the
        // same text that the tooltip shows.
        SetLocalized(remove, ToolTip.TipProperty, "Tirar arquivo");
        SetLocalized(remove, AutomationProperties.NameProperty, "Tirar arquivo");
        remove.Bind(Button.CommandProperty, ViewModelBinding("RemovePendingFileCommand"));
        // The attachment item itself is the parameter, which tells the command which attachment to
        // remove.
        remove.Bind(Button.CommandParameterProperty, new Binding());

        var close = new Path
        {
            Data = this.FindResource("IconClose") as Geometry,
            Width = 12,
            Height = 12,
            Stretch = Stretch.Uniform
        };
        close.Classes.Add("icon");
        remove.Content = close;
        content.Children.Add(remove);

        return chip;
    }

    private static TextBlock CreateOptionText()
    {
        var text = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // Binds Name on whichever item is the DataContext; long names are cut with an ellipsis
        // instead of wrapping.
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }
}
