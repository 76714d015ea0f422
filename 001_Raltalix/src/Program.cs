/*
 * Starts the app: runs Velopack's startup hook, sets the updater, then either signals a running
 * copy and exits or keeps the single-instance token for the whole Avalonia lifetime.
 */
using Avalonia;
using System;
using Raltalix.Localization;
using Avalonia.Media;
using Raltalix.Services;
using Velopack;

namespace Raltalix;

sealed class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        VelopackApp.Build().Run();

        AppPlatform.Updater = VelopackUpdater.TryCreate();

        using var single = SingleInstance.TryAcquire();
        if (single is null)
        {
            SingleInstance.SignalExisting();
            return;
        }

        // The listener runs off the UI thread, so showing the window is posted there; the null
        // check skips it until the app has set ShowMainWindow.
        single.Listen(() => global::Avalonia.Threading.Dispatcher.UIThread.Post(
            () => AppPlatform.ShowMainWindow?.Invoke()));

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .With(new FontManagerOptions { FontFallbacks = CjkFonts.Fallbacks })
            .LogToTrace();
}
