using Raltalix.Core.Interfaces;

namespace Raltalix.Core.Api;

/// <summary>API request body for registering a push–notification device. Carries the platform, the provider-issued token, and an optional app version.</summary>
public record PushDeviceRequest(PushPlatform Platform, string Token, string? AppVersion = null);
