/*
 * Marks any ScrollViewer with a "scrolling" class on each scroll event, and gives each viewer its
 * own lazily created timer that clears the class after a quiet interval.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Threading;

namespace Raltalix.Views;

/// <summary>
/// Sets a "scrolling" class on a ScrollViewer while it is being scrolled and
/// clears it shortly after scrolling stops, restarting a per-viewer dispatcher
/// timer on each scroll event.
/// </summary>
public static class ScrollIndicators
{
    private static readonly TimeSpan Linger = TimeSpan.FromSeconds(1.2);
    /// <summary>
    /// Weak keys let a viewer and its timer be collected together once nothing else references the
    /// viewer.
    /// </summary>
    private static readonly ConditionalWeakTable<ScrollViewer, DispatcherTimer> Timers = new();

    public static void Install() =>
        ScrollViewer.ScrollChangedEvent.AddClassHandler<ScrollViewer>(
            (viewer, _) => Show(viewer));

    private static void Show(ScrollViewer viewer)
    {
        viewer.Classes.Set("scrolling", true);
        var timer = Timers.GetValue(viewer, static v =>
        {
            var t = new DispatcherTimer { Interval = Linger };
            t.Tick += (_, _) =>
            {
                t.Stop();
                v.Classes.Set("scrolling", false);
            };
            return t;
        });
        // Stopping before starting restarts the countdown, so the class clears only after a full
        // interval with no further scrolling.
        timer.Stop();
        timer.Start();
    }
}
