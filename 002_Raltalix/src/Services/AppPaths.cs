/*
 * Fixed paths under the per-user local application data folder for settings, offline data and the
 * log, built once when the class is first used.
 */
using System;
using System.IO;

namespace Raltalix.Services;

public static class AppPaths
{
    public static string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "Raltalix");

    public static string SettingsPath { get; } = Path.Combine(DataDirectory, "settings.json");

    public static string OfflinePath { get; } = Path.Combine(DataDirectory, "offline.json");

    public static string LogPath { get; } = Path.Combine(DataDirectory, "logs", "raltalix.log");
}
