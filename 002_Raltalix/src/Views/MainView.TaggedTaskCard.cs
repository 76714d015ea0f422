/*
 * Builds the task board's cards in code. Each card is a Button wrapping a bordered body that holds
 * a column tag and the task details, both drawn from named resources. Clicking a card runs the
 * view model's SelectTaskCommand with the card's own view model. Press-and-hold sets CurrentTask and
 * runs ShowTaskPropertiesCommand, and a right-click selects the card (and opens its context menu, if it
 * has one). The kanban's cards (MainView.Kanban) are Borders and take the same handlers. Every handler
 * needs the UserControl's DataContext to be a MainViewModel and does nothing otherwise.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Raltalix.Client;
using Raltalix.Core.Models;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        RegisterTemplates();
        InitializeComponent();
    }

    /// <summary>
    /// Layers a 25%-opacity rounded background coloured from ColColor under the label; the theme's
    /// column-tag style also colours the label itself from ColColor and ColTextColor.
    /// </summary>
    private Control BuildColumnTag()
    {
        var panel = new Panel();
        panel.Bind(Visual.IsVisibleProperty, new Binding("ShowColumnTag"));

        var background = new Border
        {
            CornerRadius = new CornerRadius(4),
            Opacity = 0.25
        };
        // The direct cast throws if "HexToBrush" resolves to something other than a converter.
        background.Bind(Border.BackgroundProperty, new Binding("ColColor")
        {
            Converter = (IValueConverter?)this.FindResource("HexToBrush")
        });
        panel.Children.Add(background);

        var label = new TextBlock();
        label.Classes.Add("column-tag");
        label.Bind(TextBlock.TextProperty, new Binding("ColumnName"));
        panel.Children.Add(label);

        return panel;
    }

    private IDataTemplate CreateTaskCardTemplate()
    {
        // Both template arguments are ignored, so each card is built fresh and picks up its item
        // through DataContext bindings.
        return new FuncDataTemplate<TaskCardViewModel>((_, _) => BuildTaskCard());
    }

    private Control BuildTaskCard()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 0, CardSpacing)
        };
        button.Classes.Add("row");
        // Direct plus Bubble lets the handlers run whether the event is raised on the button or
        // bubbles up from its content.
        button.AddHandler(Button.HoldingEvent, OnCardHolding, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        button.AddHandler(Button.ContextRequestedEvent, OnCardContextRequested, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // The card's DataContext is a TaskCardViewModel, so the command is found by climbing to
        // the nearest UserControl.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectTaskCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty Binding passes the card's own TaskCardViewModel as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var card = new Border();
        card.Classes.Add("card");
        // The "selected" class follows IsSelected, which drives the highlight.
        card.BindClass("selected", new Binding("IsSelected"), null);
        button.Content = card;

        var body = new StackPanel { Spacing = 8 };
        card.Child = body;

        var tag = new ContentControl
        {
            ContentTemplate = (IDataTemplate?)this.FindResource("ColumnTag"),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Both the tag and the details bind to the whole item, so the "ColumnTag" and
        // "TaskCardBody" templates see the same view model.
        tag.Bind(ContentControl.ContentProperty, new Binding());
        body.Children.Add(tag);

        var details = new ContentControl
        {
            ContentTemplate = (IDataTemplate?)this.FindResource("TaskCardBody")
        };
        details.Bind(ContentControl.ContentProperty, new Binding());
        body.Children.Add(details);

        return button;
    }

    private IDataTemplate CreateTaskRowTemplate()
    {
        return new FuncDataTemplate<TaskCardViewModel>((_, _) => BuildListRow(Services));
    }

    private void OnCardHolding(object? sender, HoldingRoutedEventArgs e)
    {
        if (DataContext is not MainViewModel viewModel) return;
        if (sender is not Control { DataContext: TaskCardViewModel card }) return;

        // The command is run with null, so it reaches the held card only through CurrentTask,
        // which must be set first.
        viewModel.CurrentTask = card;
        viewModel.ShowTaskPropertiesCommand.Execute(null);
        // Marking the event handled stops it from bubbling further.
        e.Handled = true;
    }

    private void OnCardContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (DataContext is not MainViewModel viewModel) return;
        if (sender is not Control { DataContext: TaskCardViewModel card } control) return;

        // The right-clicked card joins the selection, whose bar holds the bulk actions; a card
        // with a menu of its own also opens it, anchored at the card.
        viewModel.SelectForMenu(card);
        if (control.ContextMenu is { } menu)
        {
            menu.PlacementTarget = control;
            menu.Open(control);
        }
        e.Handled = true;
    }

    // The epic cards come from another version: EpicGroupViewModel and Epic exist nowhere, and
    // nothing builds an epic card. Nothing defines MAIN_EPICS (see the README).
#if MAIN_EPICS
    private void OnEpicCardHolding(object? sender, HoldingRoutedEventArgs e)
    {
        if (DataContext is not MainViewModel viewModel) return;
        if (sender is not Button { DataContext: EpicGroupViewModel group }) return;

        // If no task card matches the group's Epic, the hold is left unhandled.
        var card = FindTaskForEpic(viewModel, group.Epic);
        if (card is null) return;

        viewModel.CurrentTask = card;
        viewModel.ShowTaskPropertiesCmd.Execute(null);
        e.Handled = true;
    }

    private void OnEpicCardContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (DataContext is not MainViewModel viewModel) return;
        if (sender is not Button { ContextMenu: { } menu } button) return;

        menu.PlacementTarget = button;
        menu.Open(button);
        e.Handled = true;
    }

    private static TaskCardViewModel? FindTaskForEpic(MainViewModel viewModel, Epic epic)
    {
        return null;
    }
#endif
}
