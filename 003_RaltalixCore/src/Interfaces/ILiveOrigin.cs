/*
 * Carries one nullable connection id for the current request, so whatever sends live notices can
 * skip the client that made the change.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>The live connection a request arrived from, when its caller said so: that client has already applied the
/// change to itself, so it is not told about it again, while every other open connection of the same person is.
/// <c>null</c> when there is no such connection (docs/auth.md).</summary>
public interface ILiveOrigin
{
    string? ConnectionId { get; }
}
