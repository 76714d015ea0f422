/*
 * The app's one window. Its data context is the MainWindowViewModel, whose page, sheets and
 * dialogs the markup stacks on top of one another.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
