/*
 * Registers and removes push device tokens through the shared ApiClient.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>Device-token registration against the Raltalix API.</summary>
public sealed class HttpPushDeviceService(ApiClient api) : IPushDeviceService
{
    public Task RegisterAsync(PushPlatform platform, string token)
        => api.PostAsync("push/devices", new PushDeviceRequest(platform, token));

    /// <summary>
    /// Removal sends the token with Android as a fixed platform, whatever platform it was
    /// registered under.
    /// </summary>
    public Task UnregisterAsync(string token)
        => api.PostAsync("push/devices/remove", new PushDeviceRequest(PushPlatform.Android, token));
}
