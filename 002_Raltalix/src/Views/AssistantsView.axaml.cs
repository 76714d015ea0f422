/*
 * Connects the assistants screen to its view model: whenever the data context becomes an
 * AssistantsViewModel, it gives it a URL-opening delegate backed by the top-level launcher, and
 * the copy button puts the connector address on the clipboard.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Raltalix.ViewModels;

namespace Raltalix.Views;

public partial class AssistantsView : UserControl
{
    public AssistantsView()
    {
        InitializeComponent();
    }

    // O VM não abre URLs sozinho: a view entrega ao ViewModel o lançador
    // do sistema, usado por "Abrir".
    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is AssistantsViewModel vm)
        {
            // If the view has no top level when the delegate runs, nothing is opened.
            vm.OpenUrl = async url =>
            {
                var top = TopLevel.GetTopLevel(this);
                if (top is not null)
                    await top.Launcher.LaunchUriAsync(url);
            };
        }
    }

    /// Copia o endereço do conector para a área de transferência (com feedback).
    private async void OnCopyMcpUrl(object? sender, RoutedEventArgs e)
    {
        // Does nothing without a view model, address or clipboard; the message is set only after
        // copying finishes.
        if (DataContext is AssistantsViewModel vm && vm.McpUrl is { } url &&
            TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(url);
            vm.Message = Raltalix.Core.Localization.L.T("Endereço copiado.");
        }
    }
}
