/*
 * Opens the file picker for the import sheet, filtered to the chosen source's extensions, and hands
 * the picked file to the view model to read. A cancelled picker changes nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Raltalix.Core.Localization;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class ImportBoardView : UserControl
{
    public ImportBoardView()
    {
        InitializeComponent();
    }

    private async void OnChooseFileClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ImportBoardViewModel vm || TopLevel.GetTopLevel(this) is not { } top) return;
        var source = vm.SelectedSource;
        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("Importar quadro"),
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType(source.Name)
                {
                    Patterns = source.Extensions.Split(", ").Select(ext => "*" + ext).ToList(),
                },
            ],
        });
        if (files.Count == 0) return;
        var file = files[0];
        var size = (long)((await file.GetBasicPropertiesAsync()).Size ?? 0);
        await using var stream = await file.OpenReadAsync();
        vm.Read(stream, file.Name, size);
    }
}
