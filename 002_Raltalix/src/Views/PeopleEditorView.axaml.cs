/*
 * PLACEHOLDER for issue 11's branch only: issue 10 writes the real PeopleEditorView.
 */
using Avalonia.Controls;

namespace Raltalix.Views;

public partial class PeopleEditorView : UserControl
{
    public PeopleEditorView()
    {
        InitializeComponent();
    }
}
