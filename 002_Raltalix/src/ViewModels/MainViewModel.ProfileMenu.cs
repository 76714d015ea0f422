/*
 * Builds a profile menu, wires its requests back to the main screen, and shows it as a sheet when
 * compact or as the settings page otherwise, awaiting its close either way. Team-settings, archive
 * and ops requests call CloseSettings before opening their area. After the menu closes, the user
 * reloads only when the profile changed, and the boards reload only when the company or team admin
 * changed.
 */
using Avalonia;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using CommunityToolkit.Mvvm.Input;

namespace Raltalix.ViewModels;

public partial class MainViewModel : ViewModelBase, IColumnEditor, ITaskActions
{
    /// <summary>Opens the profile menu — in the page while docked, as a sheet while compact.</summary>
    public async Task OpenProfileAsync(SettingsSection? section)
    {
        var profile = new ProfileViewModel(_auth, _companies, _api, _manageTeamsUi);
        // A null section leaves the profile on its own default section.
        if (section is { } chosen)
        {
            profile.Section = chosen;
        }
        // Collects team-admin changes, which are combined with profile.CompanyChanged at the end.
        var companyChanged = false;
        profile.ManageCompanyRequested += (_, _) => { CloseSettings(); OpenSettings(SettingsSection.Plan); };
        profile.ArchiveRequested += (_, _) => { CloseSettings(); OpenArchive(); };
        profile.IsOperator = _opsSections.Count > 0;
        profile.OpsRequested += (_, _) => { CloseSettings(); OpenOps(); };
        profile.SignOutRequested += (_, _) => SignOutRequested?.Invoke(this, EventArgs.Empty);
        profile.PasswordChanged += (_, _) =>
        {
            PasswordChanged = true;
            PasswordBecameValid = true;
        };
        profile.AccountDeleted += (_, _) => AccountDeleted = true;
        // No team editing on the phone (docked-only).
        if (!IsCompact)
        {
            profile.CreateTeamAdmin = () => _manageTeamsUi.CreateTeam(profile.Company?.Id);
            if (_opsSections.Count > 0)
            {
                profile.CreateOps = () => _manageTeamsUi.CreateOps();
            }
        }
        // Execute returns void, so loading is started here but not awaited, and the menu opens
        // while it runs.
        profile.LoadCommand.Execute(null);
        if (IsCompact)
        {
            await ShowSheetAsync(profile);
        }
        else
        {
            SettingsPage = profile;
            // The finally clears SettingsPage even when awaiting Closed throws.
            try { await profile.Closed; }
            finally { SettingsPage = null; }
        }

        if (profile.ProfileChanged)
        {
            await LoadUserAsync();
        }
        // A null TeamAdmin counts as unchanged.
        companyChanged |= profile.TeamAdmin?.Changed == true;

        // Plan and assistants reload after every close, whatever changed.
        await LoadPlanAsync();
        await RefreshAssistantsAsync();
        // Keeps the current board selection; with none selected it passes null and false.
        if (profile.CompanyChanged || companyChanged)
            await LoadBoardsAsync(SelectedBoard?.BoardId, SelectedBoard?.IsAllBoards ?? false);
    }

}
