/*
 * The app's own updates, through the updater of an installed copy (AppPlatform.Updater); a copy
 * run from elsewhere has none, and every check says so. CheckAsync downloads a newer release when
 * there is one; once it is ready, RestartCommand restarts into it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

public partial class AppUpdates(IAppUpdater? updater) : ObservableObject
{
    public bool IsAvailable => updater is not null;

    [ObservableProperty] private bool _isReadyToInstall;

    /// <summary>What is ready to install.</summary>
    [ObservableProperty] private string? _summary;

    public async Task<UpdateCheck> CheckAsync()
    {
        if (updater is null) return UpdateCheck.Unavailable;
        try
        {
            if (await updater.DownloadAsync() is not { } version) return UpdateCheck.UpToDate;
            Summary = T("A versão {0} foi baixada. Reinicie o Raltalix para usá-la.", version);
            IsReadyToInstall = true;
            return UpdateCheck.Ready;
        }
        catch (Exception ex)
        {
            ErrorLog.Write("Procurar atualizações", ex);
            return UpdateCheck.Failed;
        }
    }

    [RelayCommand]
    private void Restart() => updater?.RestartToApply();
}
