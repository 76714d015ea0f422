/*
 * Handles two button clicks: picking several local files and passing their paths to the task view
 * model, and saving one attachment's downloaded bytes to a file the user chooses. Each handler
 * returns quietly when its view model is missing or the picker is cancelled. A mouse wheel over a
 * date picker scrolls the sheet rather than moving the date.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Raltalix.Core.Localization;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    public TaskDetailView()
    {
        RegisterTemplates();
        InitializeComponent();
        RegisterFeedTemplates();
        AddHandler(PointerWheelChangedEvent, OnDatePickerWheel, RoutingStrategies.Tunnel);
    }

    private static void OnDatePickerWheel(object? sender, PointerWheelEventArgs e)
    {
        if ((e.Source as Visual)?.FindAncestorOfType<CalendarDatePicker>(includeSelf: true) is not { } picker
            || picker.FindAncestorOfType<ScrollViewer>() is not { } scroller) return;
        scroller.Offset = scroller.Offset.WithY(scroller.Offset.Y - e.Delta.Y * 50);
        e.Handled = true;
    }

    private async void OnBrowseClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not TaskDetailViewModel vm) return;
        var files = await TopLevel.GetTopLevel(this)!.StorageProvider
            .OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = L.T("Anexar arquivos"),
                AllowMultiple = true,
            });
        if (files is null || files.Count == 0) return;
        var paths = new System.Collections.Generic.List<string>();
        foreach (var f in files)
        {
            try
            {
                // Absolute file URIs give their local path directly; otherwise TryGetLocalPath is
                // tried, and a file with neither, or that throws, is skipped.
                if (f.Path.IsAbsoluteUri && f.Path.IsFile) paths.Add(f.Path.LocalPath);
                else if (f.TryGetLocalPath() is { } lp) paths.Add(lp);
            }
            catch { /* ignore */ }
        }
        if (paths.Count > 0)
            await vm.AddFilesAsync(paths);
    }

    private async void OnDownloadClick(object? sender, RoutedEventArgs e)
    {
        // The button sits inside the attachment template, so its own DataContext is the
        // attachment, not the task.
        if (sender is not Control c || c.DataContext is not AttachmentItemViewModel att
            || DataContext is not TaskDetailViewModel vm) return;
        var top = TopLevel.GetTopLevel(this);
        if (top is null) return;
        // A blank or whitespace name, such as " ", suggests "anexo" instead.
        string fileName = string.IsNullOrWhiteSpace(att.FileName) ? "anexo" : att.FileName;
        var file = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L.T("Baixar"),
            SuggestedFileName = fileName,
        });
        if (file is null) return;
        try
        {
            // The save picker runs first, so cancelling never starts a download, and any failure
            // is swallowed.
            await using var stream = await file.OpenWriteAsync();
            await vm.DownloadAsync(att, stream);
        }
        catch
        {
        }
    }
}
