/*
 * Registers and removes push devices by token with POST requests on the shared ApiClient. Both
 * calls send the token in the body rather than in the route.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IPushDeviceService"/> that registers and removes push devices on the server.
/// </summary>
public sealed class HttpPushDeviceService : IPushDeviceService
{
    private readonly ApiClient _api;

    public HttpPushDeviceService(ApiClient api) => _api = api;

    public Task RegisterAsync(PushPlatform platform, string token, string? appVersion = null)
        => _api.PostAsync("push/devices", new PushDeviceRequest(platform, token, appVersion));

    /// <summary>
    /// Removal reuses the registration body. The platform is always Android and the app version
    /// always null, so only the token varies between calls.
    /// </summary>
    public Task UnregisterAsync(string token) => _api.PostAsync("push/devices/remove", new PushDeviceRequest(PushPlatform.Android, token, null));
}
