/*
 * The Avalonia application. On start it loads the settings and the interface language (fetching
 * the fonts the language needs), creates the one main window over the shell, lets a second launch
 * bring that window forward through AppPlatform.ShowMainWindow, tells the host hooks whether the
 * window is active (AppPlatform.IsAppActive), and lets the shell pick the first
 * page: the main screen when the stored session still renews, the sign-in form otherwise.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Raltalix.Core.Localization;
using Raltalix.Localization;
using Raltalix.Services;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix;

public partial class App : Application
{
    /// <summary>The settings loaded at start; the profile's key box writes NewKey here.</summary>
    public static ClientSettings Settings { get; private set; } = new();

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        Settings = ClientSettings.Load();
        AppLanguage.Initialize(Settings);
        // The fonts follow the language: the one chosen at start, and each one chosen later.
        _ = AppPlatform.EnsureFontsAsync?.Invoke(L.Current);
        AppLanguage.Changed += () => _ = AppPlatform.EnsureFontsAsync?.Invoke(L.Current);
        ScrollIndicators.Install();

        var shell = new MainWindowViewModel();
        AppLanguage.Dialogs = shell;

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow { DataContext = shell };
            desktop.MainWindow = window;
            AppPlatform.ShowMainWindow = () =>
            {
                if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
                window.Show();
                window.Activate();
            };
            AppPlatform.IsAppActive = () => window.IsActive;
        }

        _ = shell.StartAsync();
        base.OnFrameworkInitializationCompleted();
    }
}
