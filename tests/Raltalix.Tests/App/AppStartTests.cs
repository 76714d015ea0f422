/*
 * Starts the app on the headless platform that AppTestPlatform builds and checks three things. The
 * desktop main window shows a single sign-in view bound to a LoginViewModel, every resource key
 * the views use resolves from that window, and Avalonia logs no warning while the window is shown
 * and laid out. To catch the warnings, Logger.Sink is swapped for a collecting sink for the test's
 * length and the previous sink is put back in finally.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix.Tests.App;

/// <summary>
/// Being in this collection makes the test share the platform hooks with the other app tests, which
/// run one at a time.
/// </summary>
[Collection(nameof(AppTestPlatform))]
public class AppStartTests
{
    /// <summary>The keys the views look up in the app's resources.</summary>
    private static readonly string[] SharedResources =
    [
        "HexToBrush", "MonoFont", "WrapPanel",
        "BgBrush", "TextBrush", "MutedBrush", "Subheading", "SubtleBrush", "LineBrush", "LineStrongBrush", "PrimaryBrush",
        "OnPrimaryBrush", "DangerBrush", "MediumBrush", "MediumSoftBrush", "GlowBrush",
        "IconPlus", "IconClose", "IconCheck", "IconArrowUp", "IconArrowRight", "IconChevronLeft", "IconTrash", "IconEdit",
        "IconUser", "IconPeople", "IconBell", "IconLock", "IconLogout", "IconDownload", "IconArchive", "IconRepeat",
        "IconRobot", "IconSliders", "IconPaperclip", "IconChecklist", "IconSubtasks", "IconKanban", "IconDescription",
        "IconComment",
    ];

    private sealed class WarningSink : ILogSink
    {
        public List<string> Messages { get; } = [];
        /// <summary>
        /// Only Warning and above reach Log, so informational and debug output never fails the
        /// test.
        /// </summary>
        public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Messages.Add(area + ": " + messageTemplate);
        /// <summary>
        /// Property values are appended after the template rather than substituted into it; this is
        /// enough to read which member a warning names.
        /// </summary>
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues) =>
            Messages.Add(area + ": " + messageTemplate + " " + string.Join(", ", propertyValues));
    }

    [AvaloniaFact]
    public void App_OpensTheMainWindowOnTheSignInForm()
    {
        var warnings = new WarningSink();
        // The previous sink is kept so that the finally block can give it back to tests that run
        // later.
        var previous = Logger.Sink;
        Logger.Sink = warnings;
        try
        {
            // The cast holds only because BuildAvaloniaApp hands the builder a
            // ClassicDesktopStyleApplicationLifetime. Any other lifetime would throw here before
            // the assertion runs.
            var window = Assert.IsType<MainWindow>(((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow);
            window.Show();
            // Running the queued dispatcher jobs lets templating and layout finish, so the visual
            // tree searched next is complete.
            Dispatcher.UIThread.RunJobs();

            var login = Assert.Single(window.GetVisualDescendants().OfType<LoginView>());
            Assert.IsType<LoginViewModel>(login.DataContext);
            // The key is passed as the failure message so that a missing resource names itself.
            Assert.All(SharedResources, key => Assert.True(window.TryFindResource(key, window.ActualThemeVariant, out var value) && value is not null, key));
            Assert.Empty(warnings.Messages);
        }
        finally
        {
            Logger.Sink = previous;
        }
    }
}
