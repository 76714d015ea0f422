/*
 * Names the platform a client reports and the header and query names that carry it; Current is
 * fixed once, when the type initialises, from the first OperatingSystem check that matches, with
 * the browser check first.
 */
namespace Raltalix.Core.Api;

/// <summary>
/// Client-platform identification sent to the server, as a request header or, where headers
/// cannot be set, as a query parameter.
/// </summary>
public static class ClientPlatform
{
    /// <summary>
    /// Header and query parameter carry the same value, one of the constants below.
    /// </summary>
    public const string Header = "X-Raltalix-Platform";
    public const string Parameter = "platform";

    /// <summary>
    /// Lowercase values that Current may take, besides the desktop fallback.
    /// </summary>
    public const string Web = "web";
    public const string Android = "android";
    public const string IOS = "ios";
    public const string Windows = "windows";
    public const string MacOS = "macos";
    public const string Linux = "linux";

    /// <summary>
    /// The platform this client declares to the server: only the platform kind, taken from the
    /// OperatingSystem.Is* checks, with "desktop" for any other system.
    /// </summary>
    public static string Current { get; } =
        OperatingSystem.IsBrowser() ? Web
        : OperatingSystem.IsAndroid() ? Android
        : OperatingSystem.IsIOS() ? IOS
        : OperatingSystem.IsWindows() ? Windows
        : OperatingSystem.IsMacOS() ? MacOS
        : OperatingSystem.IsLinux() ? Linux
        : "desktop";
}
