/*
 * Builds the visual tree for one calendar day cell in code, with every part bound to the cell's
 * data context rather than to fixed values. A bordered cell holds a dock panel: its top header
 * carries the task count badge on the right and the day number on the left, and the remaining
 * space holds the task cards and the "more" line. The builder returns a fresh tree on each call.
 * A card dragged from a day and let go over another day takes that day as its due date; a tap on a
 * day selects it.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private Control BuildCalendarDay()
    {
        var day = new Border();
        day.Classes.Add("calendar-day");
        // The leading "!" negates the bound value, so other-month is set when the day lies outside
        // the shown month.
        day.BindClass("other-month", new Binding("!IsCurrentMonth"), null);
        day.BindClass("selected", new Binding("IsSelected"), null);
        day.BindClass("today", new Binding("IsToday"), null);
        DragDrop.SetAllowDrop(day, true);
        // Listening on both the direct and the bubble route lets a release on the cell or on any
        // card inside it reach the handler.
        day.AddHandler(PointerReleasedEvent, OnCalendarDayReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        day.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

        var layout = new DockPanel();
        day.Child = layout;

        var header = new DockPanel
        {
            Margin = new Thickness(0, 0, 0, 4)
        };
        // The header is added before the tasks stack because a dock panel stretches its last child
        // over the remaining space.
        DockPanel.SetDock(header, Dock.Top);
        layout.Children.Add(header);

        var countHost = new Panel();
        // Docking right and adding before the day number leaves the number the rest of the header
        // width.
        DockPanel.SetDock(countHost, Dock.Right);
        countHost.Bind(IsVisibleProperty, new Binding("HasTasks"));
        header.Children.Add(countHost);

        var count = new Border();
        count.Classes.Add("calendar-count");
        count.BindClass("overdue", new Binding("HasOverdue"), null);
        countHost.Children.Add(count);

        var countText = new TextBlock();
        countText.Bind(TextBlock.TextProperty, new Binding("CountText"));
        count.Child = countText;

        var dayNumber = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        dayNumber.Classes.Add("calendar-daynum");
        header.Children.Add(dayNumber);

        var dayNumberText = new TextBlock();
        dayNumberText.Bind(TextBlock.TextProperty, new Binding("DayNumber"));
        dayNumber.Child = dayNumberText;

        var tasks = new StackPanel
        {
            Spacing = 3
        };
        tasks.Classes.Add("calendar-tasks");
        layout.Children.Add(tasks);

        var taskList = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TaskCardViewModel>((_, _) => BuildCalendarTaskCard())
        };
        taskList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Visible"));
        tasks.Children.Add(taskList);

        var more = new TextBlock
        {
            Margin = new Thickness(4, 0, 0, 0)
        };
        more.Classes.Add("meta");
        more.Bind(TextBlock.TextProperty, new Binding("MoreText"));
        more.Bind(IsVisibleProperty, new Binding("HasMore"));
        tasks.Children.Add(more);

        return day;
    }

    /// <summary>
    /// A release in a day cell. After a card was dragged (OnCardPointerReleased leaves it in
    /// _droppedCard), the day under the pointer, which need not be the cell the drag began in,
    /// becomes the card's due date; a tap on the cell itself selects the day.
    /// </summary>
    private void OnCalendarDayReleased(object? sender, PointerReleasedEventArgs e)
    {
        var card = _droppedCard;
        _droppedCard = null;
        if (DataContext is not MainViewModel viewModel) return;
        if (card is null)
        {
            if (sender is Control { DataContext: CalendarDayViewModel tapped })
                viewModel.Calendar.SelectDayCommand.Execute(tapped);
            e.Handled = true;
            return;
        }
        for (var visual = this.InputHitTest(e.GetPosition(this)) as Visual; visual is not null; visual = visual.GetVisualParent())
        {
            if (visual is not Border { DataContext: CalendarDayViewModel day } cell || !cell.Classes.Contains("calendar-day")) continue;
            e.Handled = true;
            if (card.Task.DueDate != day.Date) _ = viewModel.SetDueAsync(card, day.Date);
            return;
        }
    }
}
