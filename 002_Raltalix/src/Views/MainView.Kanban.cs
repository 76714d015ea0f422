/*
 * Builds the kanban board's item templates and panels in code instead of markup. Each template
 * factory wraps a builder that makes a new control tree for every item, so handlers and bindings
 * attach to each card or header separately. Cards take their selected look from the item's own
 * IsSelected, while column headers take selection from the enclosing ListBoxItem. The card body
 * and the colour converter are looked up as resources from this view each time a control is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Raltalix.Converters;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    // Item template for a task card: a selectable, clickable border that hosts the card body.
    private IDataTemplate CreateCardItemTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildCardItem());

    /// <summary>
    /// All five pointer, hold and context handlers hang on the outer border, so presses that bubble
    /// up from anywhere in the card body reach them.
    /// </summary>
    private Control BuildCardItem()
    {
        var card = new Border { Margin = new Thickness(0, 0, 0, CardSpacing) };
        card.Classes.Add("card");
        card.Classes.Add("clickable");
        card.BindClass("selected", new Binding("IsSelected"), null!);
        card.Holding += OnCardHolding;
        card.ContextRequested += OnCardContextRequested;
        card.PointerPressed += OnCardPointerPressed;
        card.PointerMoved += OnCardPointerMoved;
        card.PointerReleased += OnCardPointerReleased;

        // A Binding with no path passes the whole card item as content, so the TaskCardBody
        // template gets the same object the list holds.
        card.Child = new ContentControl
        {
            [!ContentControl.ContentProperty] = new Binding(),
            ContentTemplate = this.FindResource("TaskCardBody") as IDataTemplate,
        };
        return card;
    }

    /// <summary>
    /// Lays cards out side by side in one row.
    /// </summary>
    private ITemplate<Panel?> CreateHorizontalItemsPanelTemplate() =>
        new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal });

    // Column tab header: colour dot, name, card count and a selection underline.
    private IDataTemplate CreateColumnHeaderTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildColumnHeader());

    private Control BuildColumnHeader()
    {
        var hexToBrush = this.FindResource("HexToBrush") as IValueConverter;

        // Row one takes the rest of the height for the title, and row two is a fixed 2-pixel strip
        // for the underline.
        var header = new Grid { RowDefinitions = new RowDefinitions("*,2") };

        var title = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
        };

        var dot = new Ellipse
        {
            Width = 8,
            Height = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        dot.Bind(Shape.FillProperty, new Binding("Column.Color") { Converter = hexToBrush });
        title.Children.Add(dot);

        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("Column.Name"));
        name.Bind(TextBlock.FontWeightProperty, CreateItemSelectedBinding(UiConverters.SemiBoldIfTrue));
        title.Children.Add(name);

        var count = new TextBlock();
        count.Classes.Add("mono");
        count.Classes.Add("column-count");
        // The two limit classes bind separately, so if both flags are true, the styles decide
        // which look wins.
        count.BindClass("over-limit", new Binding("IsOverLimit"), null!);
        count.BindClass("at-limit", new Binding("IsAtLimit"), null!);
        count.Bind(TextBlock.TextProperty, new Binding("CountLabel"));
        count.VerticalAlignment = VerticalAlignment.Center;
        title.Children.Add(count);

        header.Children.Add(title);

        var underline = new Border();
        Grid.SetRow(underline, 1);
        underline.Bind(Border.BackgroundProperty, new Binding("Column.Color") { Converter = hexToBrush });
        underline.Bind(IsVisibleProperty, CreateItemSelectedBinding(null));
        header.Children.Add(underline);

        return header;
    }

    /// <summary>
    /// Reads selection from the hosting ListBoxItem rather than the data item; with a null
    /// converter the bool passes straight through, which is how the underline's visibility uses it.
    /// </summary>
    private static Binding CreateItemSelectedBinding(IValueConverter? converter) =>
        new Binding("IsSelected")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBoxItem),
            },
            Converter = converter,
        };

    /// <summary>
    /// Columns sit side by side, with KanbanColumnSpacing between them.
    /// </summary>
    private ITemplate<Panel?> CreateColumnsPanel() =>
        new FuncTemplate<Panel?>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = KanbanColumnSpacing,
        });
}
