namespace Raltalix.Core.Api;

/// <summary>A freshly created API token with its info.</summary>
public record CreatedApiToken(
    string Token,
    ApiTokenInfo Info);
