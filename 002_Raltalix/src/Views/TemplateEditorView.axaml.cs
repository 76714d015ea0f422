/*
 * Code-behind whose only job is loading the paired markup layout.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class TemplateEditorView : UserControl
{
    public TemplateEditorView()
    {
        // Builds the control tree from the markup, so it must run first.
        InitializeComponent();
    }
}
