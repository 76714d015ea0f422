/*
 * Builds, in code, the controls for linked-task rows on the task detail screen. A blocker entry
 * puts a templated linked-task row beside an icon-only remove button. Row content binds to the
 * item's own DataContext, a LinkedTask, while commands come from the enclosing UserControl's
 * DataContext, with the item passed as the command parameter. Icon and converter resources are
 * looked up once, when each control is built.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Themes.Fluent;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Models;
using Raltalix.Localization;
using Raltalix.Views;
using Raltalix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    /// <summary>
    /// The two columns give the row all spare width and the remove button only the width it needs.
    /// </summary>
    private Control BuildBlockerEntry()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 4
        };

        var content = new ContentControl
        {
            ContentTemplate = new FuncDataTemplate<LinkedTask>((_, _) => BuildLinkedTaskButton())
        };
        // An empty-path binding makes the entry's whole DataContext the Content, so the
        // FuncDataTemplate builds a row for that LinkedTask.
        content.Bind(ContentControl.ContentProperty, new Binding());
        grid.Children.Add(content);

        var removeButton = new Button
        {
            Width = 32,
            Height = 32,
            MinHeight = 32,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(removeButton, 1);
        removeButton.Classes.Add("icon");
        SetTranslated(removeButton, ToolTip.TipProperty, "Tirar bloqueio");
        SetTranslated(removeButton, AutomationProperties.NameProperty, "Tirar bloqueio");
        // The command lives on the view's view model, not on the item, and the item is sent as the
        // parameter so the command knows which blocker to remove.
        removeButton.Bind(Button.CommandProperty, AncestorCommand("DataContext.RemoveBlockerCommand"));
        removeButton.Bind(Button.CommandParameterProperty, new Binding());

        var icon = new Path
        {
            Width = 14,
            Height = 14,
            Stretch = Stretch.Uniform
        };
        icon.Classes.Add("icon");
        // If the resource is missing or is not a Geometry, the path gets no data and the button
        // shows no glyph.
        if (this.TryFindResource("IconClose", out var closeIcon))
            icon.Data = closeIcon as Geometry;
        removeButton.Content = icon;
        grid.Children.Add(removeButton);

        return grid;
    }

    private Control BuildLinkedTaskButton()
    {
        var button = new Button { Margin = new Thickness(0, 0, 0, 4) };
        button.Classes.Add("row");
        button.Bind(Button.CommandProperty, AncestorCommand("DataContext.OpenLinkedCommand"));
        button.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 8,
            Margin = new Thickness(4, 6, 4, 6)
        };
        button.Content = grid;

        var dot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        var colorBinding = new Binding("ColumnColor");
        // Without this converter, the raw ColumnColor value is bound straight to Fill.
        if (this.TryFindResource("HexToBrush", out var converter))
            colorBinding.Converter = converter as IValueConverter;
        dot.Bind(Shape.FillProperty, colorBinding);
        grid.Children.Add(dot);

        var title = new TextBlock { TextWrapping = TextWrapping.Wrap };
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Classes.Add("body");
        // Adds the "done" class while IsDone is true and removes it when it is false, so styles
        // can mark finished titles.
        title.BindClass("done", new Binding("IsDone"), null!);
        grid.Children.Add(title);

        var meta = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(meta, 2);
        meta.Classes.Add("meta");
        meta.Bind(TextBlock.TextProperty, new Binding("ColumnName"));
        grid.Children.Add(meta);

        return button;
    }

    /// <summary>
    /// Reads Task.Title, so its DataContext must expose a Task property. Long titles are cut to one
    /// line with an ellipsis.
    /// </summary>
    private static Control BuildTrimmedLabel()
    {
        var label = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        label.Bind(TextBlock.TextProperty, new Binding("Task.Title"));
        return label;
    }

    /// <summary>
    /// Walks up the tree to the nearest UserControl, which is why callers' paths begin with
    /// DataContext.
    /// </summary>
    private static Binding AncestorCommand(string path)
    {
        return new Binding(path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        };
    }

    private static void SetTranslated(Control target, AvaloniaProperty property, string key)
    {
        // A binding result is attached so the property follows its updates. Any other value is set
        // once and stays fixed.
        var value = new TExtension(key).ProvideValue(null!);
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
