/*
 * The main window's view model: the shell, plus what only the window shows around it — the
 * settings page. The page is the main screen's SettingsPage (the profile menu) while it is open;
 * the window shows it over the boards, and what the page binds here (the person, the chosen
 * section, the ops panel) is read from that profile, whose changes are passed on under the same
 * names. The About flyout's version and update check are the window's own: the update check needs
 * the updater of an installed copy, and without one the page says so.
 */
using System.ComponentModel;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

public partial class MainWindowViewModel : ShellViewModel
{
    private MainViewModel? _main;
    private ProfileViewModel? _profile;

    /// <summary>The profile menu shown as the settings page; null while the page is closed.</summary>
    public ProfileViewModel? Profile => _profile;

    public bool IsSettingsOpen => _profile is not null;

    public string DisplayName => _profile?.DisplayName ?? string.Empty;
    public string Email => _profile?.Email ?? string.Empty;
    public bool HasAvatar => _profile?.HasAvatar == true;
    public Bitmap? AvatarImage => _profile?.AvatarImage;

    public SettingsSection SelectedSection => _profile?.Section ?? SettingsSection.Account;
    public bool ShowOperations => SelectedSection == SettingsSection.Operations;
    public OpsViewModel? Ops => _profile?.Ops;

    /// <summary>Whether the ops panel is offered (the server names its operators).</summary>
    public bool IsAdmin => _profile?.IsOperator == true;

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName != nameof(CurrentPage)) return;
        if (_main is not null) _main.PropertyChanged -= OnMainChanged;
        _main = CurrentPage as MainViewModel;
        if (_main is not null) _main.PropertyChanged += OnMainChanged;
        ShowProfile();
    }

    private void OnMainChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.SettingsPage)) ShowProfile();
    }

    private void ShowProfile()
    {
        if (_profile is not null) _profile.PropertyChanged -= OnProfileChanged;
        _profile = _main?.SettingsPage as ProfileViewModel;
        if (_profile is not null) _profile.PropertyChanged += OnProfileChanged;
        foreach (var name in (string[])[nameof(Profile), nameof(IsSettingsOpen), nameof(DisplayName), nameof(Email), nameof(HasAvatar),
                     nameof(AvatarImage), nameof(SelectedSection), nameof(ShowOperations), nameof(Ops), nameof(IsAdmin)])
            OnPropertyChanged(name);
    }

    /// <summary>The profile's changes, under the names the page binds.</summary>
    private void OnProfileChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ProfileViewModel.Section))
        {
            OnPropertyChanged(nameof(SelectedSection));
            OnPropertyChanged(nameof(ShowOperations));
        }
        else
        {
            OnPropertyChanged(e.PropertyName);
        }
    }

    [RelayCommand]
    private void CloseSettings() => _profile?.CancelCommand.Execute(null);

    [RelayCommand]
    private void SelectSection(SettingsSection section)
    {
        if (_profile is not null) _profile.Section = section;
    }

    [RelayCommand]
    private void OpenArchived() => _profile?.OpenArchiveCommand.Execute(null);

    // ─────────────────────────────────────────────────────────────── About ──────────

    public string VersionText => ProfileViewModel.VersionText;

    public string CopyrightText => ProfileViewModel.CopyrightText;

    public AppUpdates Updates { get; } = new(AppPlatform.Updater);

    public bool CanCheckForUpdates => Updates.IsAvailable;

    /// <summary>What the check is doing; without an updater, that there is none to check with.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdateStatus))]
    private string? _updateStatus = AppPlatform.Updater is null
        ? T("As atualizações automáticas só existem na cópia instalada do Raltalix. Esta cópia não se atualiza sozinha.")
        : null;

    public bool HasUpdateStatus => UpdateStatus is not null;

    /// <summary>How the last check ended.</summary>
    [ObservableProperty] private string? _updateResult;

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        if (!Updates.IsAvailable) return;
        UpdateResult = null;
        UpdateStatus = T("Procurando atualizações…");
        var check = await Updates.CheckAsync();
        UpdateStatus = null;
        UpdateResult = check switch
        {
            UpdateCheck.UpToDate => T("Você já tem a versão mais recente."),
            UpdateCheck.Ready => null,
            _ => T("Não foi possível procurar atualizações agora."),
        };
    }
}
