/*
 * Hosts the archive screen, whose behavior lives in XAML bindings.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class ArchiveView : UserControl
{
    public ArchiveView()
    {
        // Builds the control tree declared in ArchiveView.axaml.
        InitializeComponent();
    }
}
