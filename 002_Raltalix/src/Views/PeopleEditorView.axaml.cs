/*
 * Code-behind that only loads the people editor markup; bindings supply behaviour.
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
