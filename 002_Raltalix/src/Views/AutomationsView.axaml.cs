/*
 * Code-behind for the automations screen; its constructor loads the layout declared in the paired
 * XAML.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Raltalix.Views
{
    public partial class AutomationsView : UserControl
    {
        public AutomationsView()
        {
            InitializeComponent();
        }
    }
}
