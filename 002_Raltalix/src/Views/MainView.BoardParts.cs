/*
 * Builds, in code, the controls and templates placed inside the task-board screen. Each static
 * factory returns a fresh control tree whose bindings use relative paths, so everything resolves
 * against the DataContext of the item being shown. Panels and controls use set values, resource
 * lookups and data bindings. The pill template instead reads its values from the control it is
 * applied to, through template bindings. No state is shared between the factories, and each call
 * builds a separate tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Raltalix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private static Panel CreateHorizontalItemsPanel()
    {
        var panel = new StackPanel();
        // Template priority lets local values and style triggers still override the orientation,
        // while ordinary styles cannot.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return panel;
    }

    private static Control CreateStackedAvatar()
    {
        var avatar = new Border();
        avatar.Classes.Add("avatar");
        avatar.Classes.Add("stacked");
        avatar.Width = 24.0;
        avatar.Height = 24.0;
        // The tooltip binds to DisplayName on the item, while the inner content below binds to the
        // whole item.
        avatar.Bind(ToolTip.TipProperty, new Binding("DisplayName"));

        var content = new ContentControl();
        avatar.Child = content;
        // A path-less Binding hands the entire DataContext item to the content, so the resource
        // template receives the full object.
        content.Bind(ContentControl.ContentProperty, new Binding());
        // GetResourceObservable follows the resource key, so the template is applied once the
        // avatar joins a tree that holds AvatarContent, and it updates if that resource changes.
        content.Bind(ContentControl.ContentTemplateProperty, content.GetResourceObservable("AvatarContent"));
        return avatar;
    }

    private static Panel CreateKanbanColumnsPanel()
    {
        var panel = new StackPanel();
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        panel.SetValue(StackPanel.SpacingProperty, KanbanColumnSpacing, BindingPriority.Template);
        return panel;
    }

    private static Control CreateMetaText()
    {
        var text = new TextBlock();
        text.Classes.Add("meta");
        // The fixed width forces long labels to trim with an ellipsis, and the tooltip below still
        // shows the full text.
        text.Width = 140.0;
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextBrush"));
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        text.Bind(ToolTip.TipProperty, new Binding("Label"));
        return text;
    }

    private static IDataTemplate CreateTaskGroupTemplate()
    {
        // The builder ignores both arguments. The created group inherits the TaskGroup item as its
        // DataContext, which is what the Title, CountText and Tasks bindings read.
        return new FuncDataTemplate<TaskGroup>((_, _) => CreateTaskGroup());
    }

    private static Control CreateTaskGroup()
    {
        var group = new StackPanel
        {
            Spacing = CardSpacing,
            Margin = new Thickness(0.0, 0.0, 0.0, 24.0)
        };

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8.0
        };
        group.Children.Add(header);

        var title = new TextBlock();
        header.Children.Add(title);
        title.Classes.Add("subheading");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));

        var count = new TextBlock();
        header.Children.Add(count);
        count.Classes.Add("mono");
        count.Bind(TextBlock.TextProperty, new Binding("CountText"));
        count.VerticalAlignment = VerticalAlignment.Center;

        var cards = new ItemsControl();
        group.Children.Add(cards);
        cards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tasks"));
        // Each task inside Tasks is rendered by whatever template the TaskCardButton resource
        // supplies.
        cards.Bind(ItemsControl.ItemTemplateProperty, cards.GetResourceObservable("TaskCardButton"));
        return group;
    }

    private static IControlTemplate CreatePillTemplate()
    {
        return new FuncControlTemplate((_, scope) =>
        {
            var stack = new StackPanel { Name = "PART_Stack" };
            // Registering the parts in the namescope lets the templated control and styles find
            // them by these names.
            scope.Register("PART_Stack", stack);
            stack.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            // Giving the stack a non-null background makes its whole area, including the gaps,
            // take pointer input.
            stack.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);

            var pill = new Border { Name = "PART_Pill" };
            stack.Children.Add(pill);
            scope.Register("PART_Pill", pill);
            pill.SetValue(WidthProperty, 56.0, BindingPriority.Template);
            pill.SetValue(Border.CornerRadiusProperty, new CornerRadius(14.0), BindingPriority.Template);
            pill.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);

            var presenter = new ContentPresenter();
            pill.Child = presenter;
            // The pill shows the templated control's Content, while the caption beneath it comes
            // from Tag.
            presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            var label = new TextBlock { Name = "PART_Label" };
            stack.Children.Add(label);
            scope.Register("PART_Label", label);
            label.Bind(TextBlock.TextProperty, new TemplateBinding(TagProperty));
            label.SetValue(TextBlock.FontWeightProperty, FontWeight.Medium, BindingPriority.Template);
            label.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);

            return stack;
        });
    }

    private static Control CreateSharedItemRow()
    {
        var row = new DockPanel();

        var icon = new Path();
        row.Children.Add(icon);
        // The icon is docked right and added first, so it takes its width before the name does.
        // The name, as the last child, fills what remains and trims when space runs short.
        DockPanel.SetDock(icon, Dock.Right);
        icon.Classes.Add("icon");
        icon.Bind(Path.DataProperty, icon.GetResourceObservable("IconPeople"));
        icon.Width = 14.0;
        icon.Height = 14.0;
        icon.Stretch = Stretch.Uniform;
        icon.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
        icon.Opacity = 0.7;
        // When IsShared is false the icon is hidden and takes no space, so the name receives the
        // full row width.
        icon.Bind(IsVisibleProperty, new Binding("IsShared"));
        icon.Bind(ToolTip.TipProperty, new Binding("SharedWith"));

        var name = new TextBlock();
        row.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.FontSize = 14.0;
        name.VerticalAlignment = VerticalAlignment.Center;
        name.TextTrimming = TextTrimming.CharacterEllipsis;

        return row;
    }
}
