namespace Raltalix.Core.Interfaces;

/// <summary>
/// The hub connection a data call came in on, if there was one - so the
/// change it causes can be spared being redrawn from the hub as well as
/// already being redrawn from the reply. Behind an interface rather than
/// read from the connection service, because this assembly cannot reach
/// HTTP.
/// </summary>
public interface ILiveOrigin
{
    /// <summary>Null when the caller had no hub connection to step back from.</summary>
    string? ConnectionId { get; }
}
