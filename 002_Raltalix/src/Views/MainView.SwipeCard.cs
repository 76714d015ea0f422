/*
 * Builds in code the visual tree for swipeable task cards and stacked member avatars.
 * CreateSwipeCardTemplate wraps BuildSwipeCard in a data template typed to TaskCardViewModel, so
 * every item gets its own fresh tree and its data reaches it through the inherited DataContext.
 * Each card lies over a back layer that holds two action columns, and the card's command is
 * resolved from the enclosing UserControl's DataContext. Icons, templates and text are looked up
 * by resource key from this control, and one static brush is shared by every icon and label.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Raltalix.Converters;
using Raltalix.Localization;
using Raltalix.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Immutable, so one brush instance can be shared by every card built.
    /// </summary>
    private static readonly IBrush SwipeForegroundBrush = new ImmutableSolidColorBrush(0xFFFFFFFF);

    /// <summary>
    /// Each call returns a new panel, because a control can have only one parent.
    /// </summary>
    private static Control BuildHorizontalItemsPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal };
    }

    /// <summary>
    /// The tooltip binds to the item's Name, and the content binds to the whole item and renders it
    /// with the AvatarContent template.
    /// </summary>
    private Control BuildStackedAvatar()
    {
        var avatar = new Border { Width = 24d, Height = 24d };
        avatar.Classes.Add("avatar");
        avatar.Classes.Add("stacked");
        avatar.Bind(ToolTip.TipProperty, new Binding("Name"));

        var content = new ContentControl();
        content.Bind(ContentControl.ContentProperty, new Binding());
        content.ContentTemplate = FindTemplate("AvatarContent");
        avatar.Child = content;

        return avatar;
    }

    private static IDataTemplate CreateTaskCardTemplate(Func<Control> build)
    {
        // The factory ignores its arguments; the item arrives later through DataContext
        // inheritance.
        return new FuncDataTemplate<TaskCardViewModel>((_, _) => build());
    }

    private IDataTemplate CreateSwipeCardTemplate()
    {
        return CreateTaskCardTemplate(BuildSwipeCard);
    }

    private Control BuildSwipeCard()
    {
        // A Panel draws children in the order they are added, so the back layer added first sits
        // beneath the card.
        var host = new Panel { Margin = new Thickness(0d, 0d, 0d, CardSpacing) };
        host.Classes.Add("swipe-host");

        var swipeBack = new Border
        {
            CornerRadius = new CornerRadius(CardSpacing, CardSpacing, CardSpacing, CardSpacing),
            IsVisible = false
        };
        swipeBack.Classes.Add("swipe-back");
        host.Children.Add(swipeBack);

        // Two equal columns: the complete action sits left and the move action is right-aligned in
        // column 1.
        var actions = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(18d, 0d, 18d, 0d)
        };
        swipeBack.Child = actions;

        var complete = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8d,
            VerticalAlignment = VerticalAlignment.Center
        };
        complete.Classes.Add("swipe-complete");
        actions.Children.Add(complete);

        complete.Children.Add(CreateSwipeIcon("IconCheck"));

        var completeLabel = CreateSwipeLabel();
        // The converter turns IsCompleted into the label, so one swipe reads as reopen or
        // complete.
        completeLabel.Bind(TextBlock.TextProperty, new Binding("IsCompleted") { Converter = UiConverters.ReopenOrComplete });
        complete.Children.Add(completeLabel);

        var move = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8d,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(move, 1);
        move.Classes.Add("swipe-move");
        actions.Children.Add(move);

        var moveLabel = CreateSwipeLabel();
        SetLocalizedText(moveLabel, "Adiar ou mover");
        move.Children.Add(moveLabel);

        move.Children.Add(CreateSwipeIcon("IconArrowRight"));

        var card = new Button();
        card.Classes.Add("row");
        card.Classes.Add("swipe-card");
        // Direct plus Bubble lets the handlers run whether the event starts on the button or
        // bubbles up from its border or body.
        card.AddHandler(HoldingEvent, OnCardHolding, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        card.AddHandler(ContextRequestedEvent, OnCardContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // The card's own DataContext is the TaskCardViewModel, so the command is taken from the
        // nearest UserControl's DataContext, and the item is passed as its parameter.
        card.Bind(Button.CommandProperty, new Binding("DataContext.OpenTaskCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        card.Bind(Button.CommandParameterProperty, new Binding());
        host.Children.Add(card);

        var cardBorder = new Border();
        cardBorder.Classes.Add("card");
        // Adds or removes the selected class whenever IsSelected changes.
        cardBorder.BindClass("selected", new Binding("IsSelected"), null);
        card.Content = cardBorder;

        var body = new ContentControl();
        body.Bind(ContentControl.ContentProperty, new Binding());
        body.ContentTemplate = FindTemplate("TaskCardBody");
        cardBorder.Child = body;

        return host;
    }

    private Path CreateSwipeIcon(string resourceKey)
    {
        var icon = new Path
        {
            Data = this.FindResource(resourceKey) as Geometry,
            Stroke = SwipeForegroundBrush,
            StrokeThickness = 2.2
        };
        icon.Classes.Add("icon");
        return icon;
    }

    private static TextBlock CreateSwipeLabel()
    {
        return new TextBlock
        {
            Foreground = SwipeForegroundBrush,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    private static void SetLocalizedText(TextBlock target, string key)
    {
        // The markup extension is called directly. A binding result keeps the text live, and any
        // other result is set once as a string.
        var value = new TExtension(key).ProvideValue(null!);
        if (value is BindingBase binding)
        {
            target.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            target.Text = value?.ToString();
        }
    }

    private IDataTemplate? FindTemplate(string resourceKey)
    {
        // Returns null when the key is missing or the resource is not a data template.
        return this.FindResource(resourceKey) as IDataTemplate;
    }
}
