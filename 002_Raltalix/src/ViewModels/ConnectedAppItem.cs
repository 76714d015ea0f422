/*
 * Wraps one authorised app's info for display, formatting its connection date in the user's
 * language, and its generated DisconnectCommand passes this item to the callback given at
 * construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Api;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>Um aplicativo autorizado a usar a conta, listado na página “Conexão com o listo”.
/// <see cref="DisconnectCommand"/> repassa este próprio item ao chamador.</summary>
public partial class ConnectedAppItem : ObservableObject
{
    private readonly ConnectedAppInfo _info;
    private readonly Func<ConnectedAppItem, Task> _disconnect;

    public ConnectedAppItem(ConnectedAppInfo info, Func<ConnectedAppItem, Task> disconnect)
    {
        _info = info;
        _disconnect = disconnect;
    }

    public string Id => _info.Id;

    public string Name => _info.Name;

    /// <summary>
    /// Without a connection time the text is empty; otherwise the time is made local before its
    /// date is shown.
    /// </summary>
    public string Dates => _info.ConnectedAt is { } c ? L.T("Conectado em {0}", L.LongDate(DateOnly.FromDateTime(c.ToLocalTime()))) : string.Empty;

    [RelayCommand]
    private Task DisconnectAsync() => _disconnect(this);
}
