/*
 * Builds parts of the task detail view in code. One method makes a clickable row bound to a single
 * task, and the other makes a one-line title bound to the view model's Task. Inside a row,
 * bindings resolve against that row's own data context, which is the task. The exception is the
 * command, which is taken from the enclosing UserControl's data context. Each call returns new
 * controls.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    private Control BuildTaskRow()
    {
        var button = new Button();
        button.Classes.Add("row");
        // The binding climbs to the nearest UserControl ancestor, so OpenTaskCommand comes from
        // the view's data context, not the task. It can resolve only once the button sits in the
        // visual tree.
        button.Bind(Button.CommandProperty, new Binding("DataContext.OpenTaskCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty Binding passes the row's own DataContext, the task itself, as the command
        // parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Margin = new Thickness(0, 0, 0, 4);

        // With Auto,*,Auto, the dot and status label keep their natural widths. The title takes
        // the rest of the space, so it wraps rather than pushing the label aside.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(4, 6, 4, 6)
        };
        button.Content = grid;

        var statusDot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The HexToBrush converter is looked up from this view's resources when the row is built.
        statusDot.Bind(Shape.FillProperty, new Binding("StatusColor")
        {
            Converter = this.FindResource("HexToBrush") as IValueConverter
        });
        grid.Children.Add(statusDot);

        var titleText = new TextBlock();
        Grid.SetColumn(titleText, 1);
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
        titleText.TextWrapping = TextWrapping.Wrap;
        titleText.Classes.Add("body");
        // The "done" class is on while Done is true and off otherwise.
        titleText.BindClass("done", new Binding("Done"), null);
        grid.Children.Add(titleText);

        var statusText = new TextBlock();
        Grid.SetColumn(statusText, 2);
        statusText.Classes.Add("meta");
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusName"));
        statusText.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(statusText);

        return button;
    }

    private Control BuildTaskTitle()
    {
        var titleText = new TextBlock();
        // The path goes through Task, so this control's DataContext is the view model rather than
        // a task.
        titleText.Bind(TextBlock.TextProperty, new Binding("Task.Title"));
        titleText.TextTrimming = TextTrimming.CharacterEllipsis;
        return titleText;
    }
}
