/*
 * Opens an address in the system's default browser through the shell: the registered handler on
 * Windows and macOS, xdg-open on Linux. When no handler exists, Process.Start throws
 * Win32Exception, which the login screen shows.
 */
using System.Diagnostics;

namespace Raltalix.Client;

/// <summary>O navegador padrão do sistema.</summary>
public class SystemBrowser
{
    public virtual void Open(Uri url)
    {
        // UseShellExecute hands the address to the system instead of running it as a program; the
        // process object is disposed at once since nothing waits for the browser.
        using var process = Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
    }
}
