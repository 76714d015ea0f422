/*
 * Enforces one process per user with a named mutex and lets later launches wake the owner over a
 * named pipe with the same derived name. TryAcquire comes first; the token it returns owns the
 * mutex, runs Listen to answer wake-ups, and releases ownership when disposed on the acquiring
 * thread. A launch that gets null calls SignalExisting instead, which connects, writes one byte
 * and leaves.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Raltalix;

/// <summary>
/// Allows only one desktop app process per user session. A launch while one
/// is already running hands its activation request to the running instance
/// over a named pipe and exits; the running instance then restores its
/// window.
/// </summary>
internal sealed class SingleInstance : IDisposable
{
    private readonly Mutex _mutex;
    private readonly string _pipeName;

    private SingleInstance(Mutex mutex, string pipeName)
    {
        _mutex = mutex;
        _pipeName = pipeName;
    }

    /// <summary>
    /// Derived from user identity, never the install path, so a
    /// version or platform upgrade still detects the existing instance.
    /// </summary>
    private static string Name()
    {
        var identity = $"{Environment.UserDomainName}\\{Environment.UserName}|app";
        // The digest is hex-encoded and cut to its first 16 characters, which is 8 bytes, so the
        // name stays short yet still depends on domain and user.
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)))[..16];
        return "Raltalix-" + hash;
    }

    /// <summary>
    /// Returns the ownership token, or null when another instance already
    /// owns the mutex.
    /// </summary>
    public static SingleInstance? TryAcquire()
    {
        var name = Name();
        // The Local prefix scopes the mutex to the current login session, and initiallyOwned is
        // false, so ownership comes only from the zero-timeout wait below.
        var mutex = new Mutex(false, @"Local\" + name);
        try
        {
            if (!mutex.WaitOne(0))
            {
                mutex.Dispose();
                return null;
            }
        }
        catch (AbandonedMutexException)
        {
            // Previous owner exited without releasing. Treat as acquired.
        }

        return new SingleInstance(mutex, name);
    }

    // Windows restricts which processes may take foreground focus. The
    // launching process holds that right, so grant it to the running
    // instance before asking that instance to bring its window forward.
    private const int AsfwAny = -1;

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    /// <summary>Signals the already-running instance to restore its window.</summary>
    public static void SignalExisting()
    {
        if (OperatingSystem.IsWindows())
        {
            AllowSetForegroundWindow(AsfwAny);
        }

        try
        {
            using var client = new NamedPipeClientStream(".", Name(),
                PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Waits up to three seconds; a timeout is caught by the filter below, and the launch
            // then simply exits.
            client.Connect(TimeSpan.FromSeconds(3));
            client.WriteByte(1);
            client.Flush();
        }
        catch (Exception ex) when (ex is TimeoutException or IOException or UnauthorizedAccessException)
        {
            // The running instance may be starting up or already exiting.
        }
    }

    /// <summary>Serves activation requests from later launches for the process lifetime.</summary>
    public void Listen(Action show) => _ = Task.Run(async () =>
    {
        while (true)
        {
            try
            {
                // Only one server instance is allowed at a time; a new one is created on each loop
                // pass, so every later launch finds a listener again.
                var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await using (server)
                {
                    await server.WaitForConnectionAsync();
                    // The byte the client writes is never read; the connection alone triggers
                    // show.
                    show();
                }
            }
            catch (Exception)
            {
                // Any failure waits a second before a new server is created, so a lasting error
                // does not spin the loop.
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }
    });

    public void Dispose()
    {
        try { _mutex.ReleaseMutex(); }
        catch (ApplicationException) { }
        _mutex.Dispose();
    }
}
