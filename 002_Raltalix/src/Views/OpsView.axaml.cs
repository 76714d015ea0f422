/*
 * The ops panel's wiring to its view model: a filter's choice, a search typed and sent with Enter,
 * and a button run with the note (and the date, when it asks for one) typed beside it. A filter
 * box first shows the value the screen has, which changes nothing; only a choice made after that
 * reloads the screen.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Raltalix.Core.Api;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class OpsView : UserControl
{
    public OpsView() => InitializeComponent();

    /// <summary>A bar's height for its value, with a sliver for zero.</summary>
    public static FuncValueConverter<double, double> BarHeight { get; } = new(value => 4 + Math.Min(86, value * 12));

    /// <summary>A button that takes something away is drawn as a danger.</summary>
    public static FuncValueConverter<string?, bool> IsDown { get; } = new(tone => tone == OpsTone.Down);

    private void OnFilterLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is ComboBox { DataContext: OpsFilter filter } box)
        {
            box.SelectedItem = filter.Options.FirstOrDefault(o => o.Value == filter.Value);
            box.Tag = filter;
        }
    }

    private void OnFilterChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The tag is set once the box shows the screen's own value; choices after that count.
        if (sender is ComboBox { Tag: OpsFilter filter, SelectedItem: OpsOption option }
            && option.Value != filter.Value && DataContext is OpsViewModel vm)
            _ = vm.SetFilterAsync(filter.Name, option.Value);
    }

    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && sender is TextBox box && DataContext is OpsViewModel { Screen.Search: { } search } vm)
        {
            e.Handled = true;
            _ = vm.SearchAsync(search.Name, box.Text);
        }
    }

    private void OnRunAction(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: OpsAction action, Parent: Panel panel } || DataContext is not OpsViewModel vm) return;
        var note = panel.Children.OfType<TextBox>().FirstOrDefault()?.Text;
        var until = panel.Children.OfType<CalendarDatePicker>().FirstOrDefault()?.SelectedDate is { } date
            ? DateOnly.FromDateTime(date)
            : (DateOnly?)null;
        _ = vm.RunAsync(action, until, note);
    }
}
