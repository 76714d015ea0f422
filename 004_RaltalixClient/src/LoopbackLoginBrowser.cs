/*
 * Provider sign-in for desktops: listens on 127.0.0.1 on a free port, opens the authorize URL in
 * the system browser and waits for the provider to redirect that browser back to
 * http://127.0.0.1:{port}/callback. The one redirect is answered with a short page telling the
 * person to go back to the app, and its query is returned. Other requests on the port, such as a
 * favicon, get a 404 and the wait goes on. Cancelling the token ends the wait and stops the
 * listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Raltalix.Core.Localization;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ILoginBrowser"/> que recebe o redirecionamento num endereço local (loopback), como pede o OAuth para
/// apps nativos.
/// </summary>
public sealed class LoopbackLoginBrowser : ILoginBrowser
{
    private readonly SystemBrowser _browser;

    public LoopbackLoginBrowser(SystemBrowser browser) => _browser = browser;

    public async Task<(string RedirectUri, IReadOnlyDictionary<string, string> Query)> SignInAsync(
        Func<string, Uri> authorizeUrlFor, CancellationToken cancellationToken)
    {
        var port = FreePort();
        var redirectUri = $"http://127.0.0.1:{port}/callback";

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        // The listener runs before the browser opens, so a provider that redirects at once still
        // finds it.
        _browser.Open(authorizeUrlFor(redirectUri));

        while (true)
        {
            // WaitAsync throws OperationCanceledException on cancel; disposing the listener then
            // ends the pending GetContextAsync.
            var context = await listener.GetContextAsync().WaitAsync(cancellationToken);

            using var response = context.Response;
            if (context.Request.Url?.AbsolutePath != "/callback")
            {
                response.StatusCode = 404;
                continue;
            }

            var query = context.Request.QueryString;
            var result = query.AllKeys.OfType<string>().ToDictionary(key => key, key => query[key] ?? string.Empty);

            var page = Encoding.UTF8.GetBytes("<!doctype html><meta charset=\"utf-8\"><title>Raltalix</title><p>"
                + WebUtility.HtmlEncode(L.T("Pronto. Pode fechar esta página e voltar ao Raltalix.")) + "</p>");
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = page.Length;
            await response.OutputStream.WriteAsync(page, cancellationToken);

            return (redirectUri, result);
        }
    }

    /// <summary>
    /// Port 0 makes the system pick a free port, which is read and released for the HTTP
    /// listener.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
