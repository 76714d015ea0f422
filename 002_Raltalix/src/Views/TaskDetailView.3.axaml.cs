/*
 * Gives the task detail control its markup-defined resources; the constructor's only work is
 * loading the paired XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Raltalix.Services;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl
{
    public TaskDetailView()
    {
        // Without this call, none of the control's XAML templates would be loaded.
        AvaloniaXamlLoader.Load(this);
    }
}
