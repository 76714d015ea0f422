/*
 * The browser side of a provider sign-in. The implementation picks the redirect address it can
 * receive on, asks the caller for the authorize URL for that address, shows it to the person and
 * hands back the query the provider redirected with.
 */
namespace Raltalix.Client;

/// <summary>Leva a pessoa à página de login do provedor e traz de volta a resposta do redirecionamento.</summary>
public interface ILoginBrowser
{
    /// <summary>
    /// authorizeUrlFor gets the redirect URI and returns the page to open; the result holds that
    /// redirect URI and the query of the redirect that came back (code and state, or error).
    /// </summary>
    Task<(string RedirectUri, IReadOnlyDictionary<string, string> Query)> SignInAsync(
        Func<string, Uri> authorizeUrlFor, CancellationToken cancellationToken);
}
