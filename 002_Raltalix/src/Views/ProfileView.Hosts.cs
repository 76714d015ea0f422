/*
 * The profile screen's remaining wiring. Once initialised, the profile card and the feedback form
 * (built in code) go into their hosts. In a sheet the view's data context is the profile itself;
 * in the settings page it is the window, whose page classes choose the section, and Body then
 * shows the window's profile. The photo button lets the person pick an image and hands its bytes
 * to the profile, which opens links through the top level's launcher.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class ProfileView
{
    private ProfileViewModel? Profile => Body.DataContext as ProfileViewModel;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        ProfileCardHost.Content = BuildProfileCard(NoServices.Instance);
        FeedbackHost.Content = BuildFeedbackPanel();
        Body.DataContextChanged += (_, _) =>
        {
            if (Profile is { } profile)
                profile.OpenUrl = async url =>
                {
                    if (TopLevel.GetTopLevel(this) is { } top) await top.Launcher.LaunchUriAsync(url);
                };
        };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is MainWindowViewModel window)
            Body.Bind(DataContextProperty, new Binding(nameof(MainWindowViewModel.Profile)) { Source = window });
        else
            Body.ClearValue(DataContextProperty);
    }

    private async void OnChoosePhoto(object? sender, RoutedEventArgs e)
    {
        if (Profile is not { } profile || TopLevel.GetTopLevel(this) is not { } top) return;
        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.ImageAll],
        });
        if (files.Count == 0) return;
        await using var stream = await files[0].OpenReadAsync();
        using var bytes = new MemoryStream();
        await stream.CopyToAsync(bytes);
        var type = Path.GetExtension(files[0].Name).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            _ => "image/jpeg",
        };
        await profile.SetPhotoAsync(bytes.ToArray(), type);
    }
}
