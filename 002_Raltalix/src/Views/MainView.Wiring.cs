/*
 * Joins MainView's code builders to its markup: the spacing the builders share, the templates
 * registered as resources under the keys the markup and the builders look up, the service
 * provider the XAML-style builders (the nested Builders class) resolve resources through, the focus of the
 * quick-add box, the click of a bulk choice, the bulk field editor, pull-to-refresh, and dragging a card. A card pressed and moved past DragDistance is being dragged; let go
 * over a column or a card, it is placed there (before the card when let go on its upper half,
 * after it otherwise); let go elsewhere, the calendar day it was dragged from takes the drop
 * (OnCalendarDayReleased). A press let go without moving is a tap.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class MainView
{
    /// <summary>The gap between cards, and their corner radius.</summary>
    private const double CardSpacing = 8;

    /// <summary>The gap between kanban columns and between the list's cells.</summary>
    private const double KanbanColumnSpacing = 12;

    /// <summary>How far a card is swiped before the swipe acts; also the list's priority column width.</summary>
    private const double SwipeCommitMin = 90;

    /// <summary>The width of an extra column of the list (its header and its cells).</summary>
    private const double ListCellWidth = 144;

    /// <summary>How far a pressed card moves before it is being dragged.</summary>
    private const double DragDistance = 6;

    private IServiceProvider? _services;
    private TaskCardViewModel? _pressedCard;
    private Control? _pressedControl;
    private Point _pressedAt;
    private bool _dragging;
    /// <summary>A card dragged out of a calendar day, for OnCalendarDayReleased.</summary>
    private TaskCardViewModel? _droppedCard;

    private IServiceProvider Services => _services ??= new BuilderServices(this);

    private void RegisterTemplates()
    {
        Resources["TaskCardBody"] = Builders.BuildTaskCardBodyTemplate(Services);
        Resources["ColumnTag"] = new FuncDataTemplate<TaskCardViewModel>((_, _) => BuildColumnTag());
        Resources["LabelChip"] = CreateLabelTemplate();
        Resources["FieldChip"] = CreateFieldChipTemplate();
        Resources["TaskCard"] = CreateCardItemTemplate();
        Resources["TaskCardButton"] = CreateTaskCardTemplate();
        Resources["TaskRow"] = CreateTaskRowTemplate();
        Resources["BulkChoiceItem"] = Builders.BuildBulkChoiceTemplate(Services);
        Resources["BulkFieldEditor"] = new FuncDataTemplate<FieldEditor>((editor, _) => BuildBulkFieldEditor(editor));
        Resources["KindChoice"] = new FuncDataTemplate<ColumnKindChoice>((_, _) => BuildKindChoiceItem());
        Resources["SwatchChoice"] = new FuncDataTemplate<ColumnColorChoice>((_, _) => BuildSwatchItem());
        Resources["SwatchPanel"] = new FuncTemplate<Panel?>(BuildSwatchItemsPanel);
        Resources["ColumnsPanel"] = CreateColumnsPanel();
        Resources["ListCellsPanel"] = new FuncTemplate<Panel?>(() => (Panel)BuildSingleRowPanel());
        Resources["FilterOptionToggle"] = new FuncDataTemplate<FilterOption>((_, _) => Templates.FilterCheckBox());
        Resources["FilterGroup"] = new FuncDataTemplate<FilterSection>((_, _) => BuildFilterGroup());
        Resources["FilterChip"] = new FuncDataTemplate<FilterOption>((_, _) => BuildFilterChip(Services));
        Resources["CalendarDay"] = new FuncDataTemplate<CalendarDayViewModel>((_, _) => BuildCalendarDay());
        Resources["DayHeader"] = new FuncDataTemplate<string>((_, _) => Templates.DayHeader());
        Resources["WeekdayGrid"] = new FuncTemplate<Panel?>(() => (Panel)Templates.WeekdayGrid());
        Resources["MonthGrid"] = new FuncTemplate<Panel?>(() => (Panel)Templates.MonthGrid());
        Resources["TimelineBar"] = CreateTimelineBarTemplate();
        Resources["ComparisonBars"] = new FuncDataTemplate<DashboardWeek>((_, _) => BuildComparisonBars());
    }

    /// <summary>One cell of the list's stage columns: its text, as wide as the column's header.</summary>
    private static Control BuildStageCell(IServiceProvider services)
    {
        var text = new TextBlock
        {
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Width = ListCellWidth,
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
        };
        text.Classes.Add("meta");
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        return text;
    }

    /// <summary>The quick-add box takes the keyboard as soon as it shows.</summary>
    private void OnQuickAddPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == IsVisibleProperty && sender is TextBox { IsVisible: true } box)
            Dispatcher.UIThread.Post(() => box.Focus());
    }

    /// <summary>
    /// A bulk choice's command (or a column menu's archive) runs through its binding; the click
    /// closes the menu it sits in, once the command has run (closed, the choice loses its data
    /// context and command).
    /// </summary>
    private void OnBulkChoiceClick(object? sender, RoutedEventArgs e)
    {
        if ((sender as ILogical)?.FindLogicalAncestorOfType<Popup>() is { } popup)
            Dispatcher.UIThread.Post(() => popup.IsOpen = false);
    }

    /// <summary>
    /// One custom field of the bulk field editor: its name over an input fitting its type. The
    /// value goes to the editor as FieldValues keeps it (invariant text: a choice or a person by
    /// id, a date as yyyy-MM-dd, a ticked box as "true", an unticked one as empty, which clears
    /// it); a field left untouched stays null and is not sent.
    /// </summary>
    private static Control BuildBulkFieldEditor(FieldEditor editor)
    {
        Control input;
        switch (editor.Field.Type)
        {
            case Core.Models.FieldType.Select:
                var options = new ComboBox { ItemsSource = editor.Field.Options, DisplayMemberBinding = new Binding("Name") };
                options.SelectionChanged += (_, _) => editor.Value = (options.SelectedItem as Core.Models.FieldOption)?.Id.ToString();
                input = options;
                break;
            case Core.Models.FieldType.Person:
                var people = new ComboBox { ItemsSource = editor.People, DisplayMemberBinding = new Binding("Name") };
                people.SelectionChanged += (_, _) => editor.Value = (people.SelectedItem as PersonChoice)?.UserId?.ToString();
                input = people;
                break;
            case Core.Models.FieldType.Date:
                var date = new CalendarDatePicker();
                date.SelectedDateChanged += (_, _) =>
                    editor.Value = date.SelectedDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                input = date;
                break;
            case Core.Models.FieldType.Checkbox:
                var box = new CheckBox();
                box.IsCheckedChanged += (_, _) => editor.Value = box.IsChecked == true ? "true" : "";
                input = box;
                break;
            default:
                input = new TextBox { [!TextBox.TextProperty] = new Binding(nameof(FieldEditor.Value)) };
                break;
        }
        input.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
        var name = new TextBlock { Text = editor.Field.Name };
        name.Classes.Add("meta");
        return new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 8), Children = { name, input } };
    }

    /// <summary>Atualizar pulls the board down as a finger would, so both reload the same way.</summary>
    private void OnRefreshClick(object? sender, RoutedEventArgs e) => Refresher.RequestRefresh();

    private async void OnRefreshRequested(object? sender, RefreshRequestedEventArgs e)
    {
        var deferral = e.GetDeferral();
        try
        {
            if (DataContext is MainViewModel viewModel) await viewModel.PullRefreshAsync();
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnCardPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control { DataContext: TaskCardViewModel card } control
            || !e.GetCurrentPoint(control).Properties.IsLeftButtonPressed)
            return;
        _pressedCard = card;
        _pressedControl = control;
        _pressedAt = e.GetPosition(this);
        _dragging = false;
    }

    private void OnCardPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_pressedControl is null || _dragging) return;
        var moved = e.GetPosition(this) - _pressedAt;
        if (Math.Abs(moved.X) + Math.Abs(moved.Y) < DragDistance) return;
        _dragging = true;
        _pressedControl.Classes.Add("dragging");
    }

    private void OnCardPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        var card = _pressedCard;
        var dragged = _dragging;
        _pressedControl?.Classes.Remove("dragging");
        _pressedCard = null;
        _pressedControl = null;
        _dragging = false;
        if (card is null || DataContext is not MainViewModel viewModel) return;
        if (!dragged)
        {
            e.Handled = true;
            viewModel.SelectTaskCommand.Execute(card);
            return;
        }

        // What lies under the pointer: a card (the place is before or after it) or a column.
        var point = e.GetPosition(this);
        TaskCardViewModel? target = null;
        Control? targetControl = null;
        BoardColumnViewModel? column = null;
        for (var visual = this.InputHitTest(point) as Visual; visual is not null && column is null; visual = visual.GetVisualParent())
        {
            if (visual is Border { DataContext: TaskCardViewModel over } border && border.Classes.Contains("card"))
                (target, targetControl) = (over, border);
            else if (visual is StyledElement { DataContext: BoardColumnViewModel columnView })
                column = columnView;
        }
        if (column is null)
        {
            // A calendar card's release goes on to the day cell it sits in.
            if (sender is Control source && source.Classes.Contains("calendar-task")) _droppedCard = card;
            return;
        }
        e.Handled = true;

        Guid? before = null;
        if (target is not null && targetControl is not null)
        {
            var upper = e.GetPosition(targetControl).Y < targetControl.Bounds.Height / 2;
            var index = column.Tasks.IndexOf(target);
            before = upper ? target.Task.Id
                : column.Tasks.Skip(index + 1).FirstOrDefault(c => c != card)?.Task.Id;
        }
        _ = viewModel.PlaceTaskAsync(card.Task.Id, column.Column.Id, before);
    }

    /// <summary>
    /// What the XAML-style builders ask of their IServiceProvider: this view as the root object
    /// and the target, and this view then the application as the places resources are found.
    /// </summary>
    private sealed class BuilderServices(MainView view)
        : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlParentStackProvider, IProvideValueTarget
    {
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        public object RootObject => view;
        public object IntermediateRootObject => view;
        public IEnumerable<object> Parents => Application.Current is { } app ? [view, app] : [view];
        public object TargetObject => view;
        public object TargetProperty => null!;
    }
}
