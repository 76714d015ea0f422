/*
 * Builds the main view's item templates in code: sort option buttons, filter checkboxes, titled
 * task groups, and the grids and headers of the calendar. Each factory returns a new, unattached
 * control whose values come from bindings to the item it will display, so one call serves one
 * item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    private static class Templates
    {
        // Sort option in the task list header.
        public static Control SortOptionButton()
        {
            // The tooltip and the command parameter both read the item's Mode. The command is not
            // on the item, so it is looked up on the DataContext of the nearest enclosing
            // UserControl.
            var button = new Button
            {
                Classes = { "list-sort" },
                Width = 140,
                [!ToolTip.TipProperty] = new Binding("Mode.Description"),
                [!Button.CommandProperty] = new Binding("DataContext.SelectSortCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                },
                [!Button.CommandParameterProperty] = new Binding("Mode"),
                Content = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Label"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                }
            };
            return button;
        }

        public static Control FilterCheckBox() => new CheckBox
        {
            [!ContentControl.ContentProperty] = new Binding("Name"),
            [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected")
        };

        // A titled group of task rows.
        public static Control TaskGroup()
        {
            var tasks = new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Tasks")
            };
            // The row template is the resource keyed "TaskRow", found from this control's place in
            // the tree. It resolves only once the list is attached under something that defines
            // that key.
            tasks.Bind(ItemsControl.ItemTemplateProperty, tasks.GetResourceObservable("TaskRow"));

            // The header row with the title and count sits above the card holding the rows. The
            // bottom margin of 24 separates consecutive groups.
            return new StackPanel
            {
                Spacing = CardSpacing,
                Margin = new Thickness(0, 0, 0, 24),
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new TextBlock
                            {
                                Classes = { "subheading" },
                                [!TextBlock.TextProperty] = new Binding("Title")
                            },
                            new TextBlock
                            {
                                Classes = { "mono" },
                                [!TextBlock.TextProperty] = new Binding("CountText"),
                                VerticalAlignment = VerticalAlignment.Center
                            }
                        }
                    },
                    new Border
                    {
                        Classes = { "card" },
                        Padding = new Thickness(0),
                        Child = tasks
                    }
                }
            };
        }

        /// <summary>
        /// Rows are left unset, so seven items fill a single row.
        /// </summary>
        public static Control WeekdayGrid() => new UniformGrid { Columns = 7 };

        /// <summary>
        /// An empty binding path shows the item itself rather than one of its properties.
        /// </summary>
        public static Control DayHeader() => new TextBlock
        {
            Classes = { "section" },
            [!TextBlock.TextProperty] = new Binding(),
            HorizontalAlignment = HorizontalAlignment.Center
        };

        /// <summary>
        /// The 6 by 7 layout holds 42 cells. A 31-day month that starts six cells in needs only 37.
        /// </summary>
        public static Control MonthGrid() => new UniformGrid { Columns = 7, Rows = 6 };
    }
}
