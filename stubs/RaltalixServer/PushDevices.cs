/*
 * Stand-in for the app's API server: push device registration. Devices are kept, one person per
 * device token (a token registered again moves to whoever registered it last), but the stand-in
 * pushes nothing.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Server;

public static class PushDevices
{
    public static void MapPushDevices(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapPost("push/devices", (PushDeviceRequest body, IPushDeviceService devices) => devices.RegisterAsync(body.Platform, body.Token, body.AppVersion));
        v1.MapPost("push/devices/remove", (PushDeviceRequest body, IPushDeviceService devices) => devices.UnregisterAsync(body.Token));
    }
}

public sealed class PushDeviceService(Store store, ICurrentUserContext current, IClock clock) : IPushDeviceService
{
    public Task RegisterAsync(PushPlatform platform, string token, string? appVersion = null)
    {
        if (string.IsNullOrWhiteSpace(token))
            throw new DomainException(L.T("Falta o token do aparelho."));
        lock (store.Gate)
        {
            store.PushDevices.RemoveAll(d => d.Token == token);
            store.PushDevices.Add(new PushDevice(Guid.NewGuid(), current.UserId, platform, token, appVersion, clock.UtcNow));
        }
        return Task.CompletedTask;
    }

    public Task UnregisterAsync(string token)
    {
        lock (store.Gate)
            store.PushDevices.RemoveAll(d => d.Token == token && d.UserId == current.UserId);
        return Task.CompletedTask;
    }
}
