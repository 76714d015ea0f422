/*
 * Builds the task-board controls in code and binds them by name to whatever data context they are
 * placed under. Each builder returns a new control or panel on each call. The filter group shows a
 * heading and a wrapping list of option toggles. A chip is a button that sends its own item to the
 * enclosing view's remove command. Templates, brushes and icon geometry are looked up as resources
 * from this view, so they must be defined where the view can reach them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Localization;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private Control BuildFilterGroup()
    {
        var panel = new StackPanel
        {
            Spacing = 6.0,
            Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
        };

        var header = new TextBlock();
        header.Classes.Add("meta");
        header.FontWeight = FontWeight.SemiBold;
        header.Bind(TextBlock.TextProperty, new Binding("Title"));
        // The heading is hidden whenever HasTitle is false, even if Title holds text.
        header.Bind(Visual.IsVisibleProperty, new Binding("HasTitle"));
        header.TextTrimming = TextTrimming.CharacterEllipsis;
        panel.Children.Add(header);

        var options = new ItemsControl();
        options.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
        // Both casts accept null, so a missing resource leaves the control's default panel and
        // item template in place.
        options.ItemsPanel = (ITemplate<Panel?>?)this.FindResource("WrapPanel");
        options.ItemTemplate = (IDataTemplate?)this.FindResource("FilterOptionToggle");
        panel.Children.Add(options);

        return panel;
    }

    private Control BuildFilterChip(IServiceProvider? serviceProvider)
    {
        var button = new Button();
        button.Classes.Add("filter-chip");
        button.Margin = new Thickness(0.0, 0.0, 6.0, 6.0);
        // The chip's own DataContext is a filter option, so the command is taken from the search of
        // the nearest UserControl ancestor's DataContext instead.
        button.Bind(Button.CommandProperty, new Binding("DataContext.Search.RemoveFilterCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty path binds the whole option item, which becomes the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        object? tip = new TExtension("Tirar filtro").ProvideValue(serviceProvider!);
        // ProvideValue may return a binding or a plain value, so the tip is bound in one case and
        // set directly in the other.
        if (tip is BindingBase tipBinding)
            button.Bind(ToolTip.TipProperty, tipBinding);
        else
            ToolTip.SetTip(button, tip);

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6.0
        };
        button.Content = content;

        var colorDot = new Ellipse
        {
            Width = 8.0,
            Height = 8.0,
            VerticalAlignment = VerticalAlignment.Center
        };
        colorDot.Bind(Visual.IsVisibleProperty, new Binding("HasColor"));
        colorDot.Bind(Shape.FillProperty, new Binding("Color")
        {
            Converter = (IValueConverter?)this.FindResource("HexToBrush")
        });
        content.Children.Add(colorDot);

        var title = new TextBlock();
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        title.FontSize = 12.0;
        title.VerticalAlignment = VerticalAlignment.Center;
        content.Children.Add(title);

        var closeIcon = new Path();
        closeIcon.Classes.Add("icon");
        closeIcon.Data = (Geometry?)this.FindResource("IconClose");
        closeIcon.Width = 12.0;
        closeIcon.Height = 12.0;
        content.Children.Add(closeIcon);

        return button;
    }

    private Panel BuildStackItemsPanel()
    {
        var panel = new StackPanel();
        // Template priority lets local values set later still override this spacing.
        panel.SetValue(StackPanel.SpacingProperty, 12.0, BindingPriority.Template);
        return panel;
    }

    private Panel BuildKanbanColumnsPanel()
    {
        var grid = new UniformGrid();
        // Rows fixed at 1 places every column in a single row, with each column given an equal
        // width.
        grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        grid.SetValue(UniformGrid.ColumnSpacingProperty, KanbanColumnSpacing, BindingPriority.Template);
        return grid;
    }
}
