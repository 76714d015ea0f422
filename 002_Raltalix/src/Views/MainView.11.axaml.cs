/*
 * Builds the visual tree for one calendar day cell in code, with every part bound to the cell's
 * data context rather than to fixed values. A bordered cell holds a dock panel: its top header
 * carries the task count badge on the right and the day number on the left, and the remaining
 * space holds the task cards and the "more" line. The builder returns a fresh tree on each call.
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
        day.Bind(AutomationProperties.NameProperty, new Binding("AutomationName"));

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
        countText.Bind(TextBlock.TextProperty, new Binding("TaskCountText"));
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
        taskList.Bind(ItemsControl.ItemsSourceProperty, new Binding("VisibleTasks"));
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
}
