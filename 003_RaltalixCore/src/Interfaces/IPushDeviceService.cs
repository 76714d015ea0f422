/*
 * Lets the active user add or drop a device's push token; unregistering needs only the token, and
 * the app version is optional.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>
/// Registers the active user's device for push notifications, so it can be told about an update while the application
/// is not running, and removes it again.
/// </summary>
public interface IPushDeviceService
{
    Task RegisterAsync(PushPlatform platform, string token, string? appVersion = null);
    Task UnregisterAsync(string token);
}
