/*
 * Copies the bound TaskDetailViewModel's task ID to the system clipboard when the badge wired to
 * OnTaskBadgeTapped is tapped.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    private async void OnTaskBadgeTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is not TaskDetailViewModel vm) return;
        var id = vm.TaskId.Value.ToString();
        var toplevel = TopLevel.GetTopLevel(this);
        // With no top level or no clipboard, the tap silently does nothing.
        if (toplevel?.Clipboard != null)
            await toplevel.Clipboard.SetTextAsync(id);
    }
}
