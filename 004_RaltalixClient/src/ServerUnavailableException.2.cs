using Raltalix.Core.Localization;

namespace Raltalix.Client;

/// <summary>
/// The server could not be reached at all (DNS, refused, timed out). Kept apart from
/// <see cref="SessionExpiredException"/> so the app can say "you're offline" instead of pretending
/// the session ended.
/// </summary>
public class ServerUnavailableException : Exception
{
    /// <summary>
    /// The inner exception is optional, so a 5xx can be reported as unavailable without having a
    /// network error behind it.
    /// </summary>
    public ServerUnavailableException(string message, Exception? inner = null) : base(message, inner) { }

    public ServerUnavailableException(Exception inner)
        : this(L.T("Sem conexão com o servidor do Raltalix. Confira a internet e tente de novo."), inner) { }
}
