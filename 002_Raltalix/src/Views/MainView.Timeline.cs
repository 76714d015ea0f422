/*
 * Draws the timeline in code: each row's bar placed by its start and due date at the scale's day
 * width, from the timeline's first day; the header's dates (every day, every Monday or every
 * first of the month, by scale) and the line of today, redrawn whenever the timeline's rows
 * change; and the scroll to today the timeline asks for.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Threading;
using Raltalix.Core.Localization;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class MainView
{
    /// <summary>The height of a timeline row, the same for its title and its bar.</summary>
    private const double TimelineRowHeight = 32;

    private TimelineViewModel? _timeline;

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (_timeline is not null)
        {
            _timeline.PropertyChanged -= OnTimelineChanged;
            _timeline.ScrollToTodayRequested -= OnTimelineToday;
        }
        _timeline = (DataContext as MainViewModel)?.Timeline;
        if (_timeline is null) return;
        _timeline.PropertyChanged += OnTimelineChanged;
        _timeline.ScrollToTodayRequested += OnTimelineToday;
        DrawTimelineHeader();
    }

    private IDataTemplate CreateTimelineBarTemplate() =>
        new FuncDataTemplate<TimelineRow>((row, _) => BuildTimelineBar(row));

    /// <summary>One row's bar (a milestone is one day long), a button that opens the task.</summary>
    private Control BuildTimelineBar(TimelineRow? row)
    {
        var panel = new Panel { Height = TimelineRowHeight };
        if (row is null || _timeline is not { } timeline) return panel;
        panel.Width = TimelineX(timeline, timeline.To.AddDays(1));

        var bar = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(TimelineX(timeline, row.Start), 0, 0, 0),
            Width = Math.Max(timeline.DayWidth, TimelineX(timeline, row.End.AddDays(1)) - TimelineX(timeline, row.Start)),
            CommandParameter = row.Card,
            Content = new TextBlock { Text = row.Title, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis },
        };
        bar.Classes.Add("timeline-bar");
        if (row.IsMilestone) bar.Classes.Add("milestone");
        if (row.Card.IsDone) bar.Classes.Add("done");
        if (row.Card.IsOverdue) bar.Classes.Add("overdue");
        ToolTip.SetTip(bar, row.Card.Tooltip);
        bar.Bind(Button.CommandProperty, new Binding("DataContext.OpenTaskCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        panel.Children.Add(bar);
        return panel;
    }

    /// <summary>Where a day begins, in the timeline's width.</summary>
    private static double TimelineX(TimelineViewModel timeline, DateOnly day) =>
        (day.DayNumber - timeline.From.DayNumber) * timeline.DayWidth;

    private void OnTimelineChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(TimelineViewModel.Rows)) DrawTimelineHeader();
    }

    /// <summary>The dates over the bars, and the line of today.</summary>
    private void DrawTimelineHeader()
    {
        if (_timeline is not { } timeline) return;
        var culture = L.Culture(L.Current);
        TimelineHeader.Children.Clear();
        TimelineHeader.Width = TimelineX(timeline, timeline.To.AddDays(1));
        for (var day = timeline.From; day <= timeline.To; day = day.AddDays(1))
        {
            var text = timeline.Scale switch
            {
                TimelineScale.Months => day.Day == 1 ? day.ToString("MMM yyyy", culture) : null,
                TimelineScale.Weeks => day.DayOfWeek == DayOfWeek.Monday ? day.ToString("dd MMM", culture) : null,
                _ => day.Day == 1 ? day.ToString("MMM", culture) : day.Day.ToString(culture),
            };
            if (text is null) continue;
            var label = new TextBlock { Text = text };
            label.Classes.Add("meta");
            Canvas.SetLeft(label, TimelineX(timeline, day) + 2);
            Canvas.SetTop(label, 6);
            TimelineHeader.Children.Add(label);
        }
        TimelineToday.Margin = new Thickness(TimelineX(timeline, TimelineViewModel.Today) + timeline.DayWidth / 2, 0, 0, 0);
    }

    /// <summary>Brings today to the first third of the visible width.</summary>
    private void OnTimelineToday(object? sender, EventArgs e)
    {
        if (_timeline is not { } timeline) return;
        Dispatcher.UIThread.Post(() =>
        {
            var x = TimelineX(timeline, TimelineViewModel.Today) - TimelineScroll.Viewport.Width / 3;
            TimelineScroll.Offset = new Vector(Math.Max(0, x), TimelineScroll.Offset.Y);
        });
    }
}
