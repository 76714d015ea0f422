/*
 * Builds the controls for three MainView item templates in code: a calendar task card, a one-row
 * items panel and a pair of comparison bars. Every value comes from bindings against the displayed
 * item's DataContext, so each call returns a fresh, stateless tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
  // Calendar task card: tag on the left, trimmed title on the right,
  // drag handled by the card pointer handlers.
  private Control BuildCalendarTaskCard()
  {
    var card = new Border
    {
      Margin = new Thickness(0, 0, 0, 3),
    };
    card.Classes.Add("calendar-task");
    // The done and overdue classes follow IsDone and IsOverdue, so styles keyed on them restyle
    // the card whenever those values change.
    card.BindClass("done", new Binding("IsDone"), null);
    card.BindClass("overdue", new Binding("IsOverdue"), null);
    card.Bind(ToolTip.TipProperty, new Binding("Tooltip"));
    // Direct plus Bubble lets the handlers see pointer events raised on the card itself and those
    // bubbling up from the tag and title inside it.
    card.AddHandler(PointerPressedEvent, OnCardPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    card.AddHandler(PointerMovedEvent, OnCardPointerMoved, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    card.AddHandler(PointerReleasedEvent, OnCardPointerReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble);

    var grid = new Grid
    {
      ColumnDefinitions = new ColumnDefinitions("Auto,*"),
      ColumnSpacing = 5,
    };
    card.Child = grid;

    var tag = new ContentControl
    {
      MaxWidth = 72,
    };
    // A binding with no path hands the tag the whole item, which the ColumnTag template renders.
    tag.Bind(ContentControl.ContentProperty, new Binding());
    tag.ContentTemplate = this.FindResource("ColumnTag") as IDataTemplate;
    grid.Children.Add(tag);

    var title = new TextBlock
    {
      TextTrimming = TextTrimming.CharacterEllipsis,
      VerticalAlignment = VerticalAlignment.Center,
    };
    title.Classes.Add("title");
    title.Bind(TextBlock.TextProperty, new Binding("Task.Title"));
    Grid.SetColumn(title, 1);
    grid.Children.Add(title);

    return card;
  }

  // Items panel laying its items out in a single row.
  private Control BuildSingleRowPanel()
  {
    // With one row, every item gets its own column of equal width.
    return new UniformGrid
    {
      Rows = 1,
    };
  }

  // Two bars side by side with a label underneath.
  private Control BuildComparisonBars()
  {
    // A transparent rather than absent background keeps the gaps hit-testable, so the tooltip also
    // shows there.
    var root = new StackPanel
    {
      Spacing = 6,
      Background = Brushes.Transparent,
    };
    root.Bind(ToolTip.TipProperty, new Binding("Tip"));

    var bars = new StackPanel
    {
      Orientation = Orientation.Horizontal,
      Spacing = 3,
      Height = 120,
      HorizontalAlignment = HorizontalAlignment.Center,
    };
    root.Children.Add(bars);

    // Bottom alignment in the 120-high row makes both bars rise from a shared baseline.
    var previousBar = new Border
    {
      Width = 12,
      CornerRadius = new CornerRadius(3, 3, 0, 0),
      VerticalAlignment = VerticalAlignment.Bottom,
    };
    previousBar.Bind(HeightProperty, new Binding("CreatedHeight"));
    // A dynamic resource keeps the brush in step if the resource changes at run time.
    previousBar.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LineStrongBrush"));
    bars.Children.Add(previousBar);

    var currentBar = new Border
    {
      Width = 12,
      CornerRadius = new CornerRadius(3, 3, 0, 0),
      VerticalAlignment = VerticalAlignment.Bottom,
    };
    currentBar.Bind(HeightProperty, new Binding("CompletedHeight"));
    currentBar.Bind(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryBrush"));
    bars.Children.Add(currentBar);

    var label = new TextBlock
    {
      FontSize = CardSpacing,
      HorizontalAlignment = HorizontalAlignment.Center,
    };
    label.Classes.Add("mono");
    label.Bind(TextBlock.TextProperty, new Binding("Label"));
    root.Children.Add(label);

    return root;
  }
}
