/*
 * Provides a local HTTP endpoint that webhook tests can hand to the server and then await, one
 * request at a time, to read what was delivered.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Raltalix.Tests;

/// <summary>A webhook address on a free loopback port; each ReceiveAsync waits for one delivery and gives its body.</summary>
public sealed class HookListener : IDisposable
{
    private readonly HttpListener _listener = new();

    public HookListener()
    {
        // Binding port 0 lets the system choose a free port. The probe is stopped so that
        // HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // HttpListener prefixes must end with a slash.
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/hook/";
        probe.Stop();
        _listener.Prefixes.Add(Url);
        _listener.Start();
    }

    public string Url { get; }

    public async Task<string> ReceiveAsync()
    {
        // WaitAsync throws TimeoutException if no request arrives within ten seconds, so a missing
        // delivery fails the test instead of hanging it.
        var context = await _listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var body = await reader.ReadToEndAsync();
        // Closing the response sends the reply, so the delivering side is not left waiting.
        context.Response.Close();
        return body;
    }

    public void Dispose() => _listener.Close();
}
