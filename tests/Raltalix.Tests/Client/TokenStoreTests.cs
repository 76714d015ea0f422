/*
 * Checks that OsTokenStore keeps one refresh token per server address in files under the given
 * directory. A fresh instance must read back what an earlier one saved, and on Unix each file must
 * be readable and writable by its owner only.
 */
using Raltalix.Client;

namespace Raltalix.Tests.Client;

public class TokenStoreTests
{
    [Fact]
    public void OsTokenStore_KeepsOneUserOnlyFilePerServer()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var local = OsTokenStore.TryCreate(directory, new Uri("http://127.0.0.1:5080/"))!;
            var other = OsTokenStore.TryCreate(directory, new Uri("http://127.0.0.1:5081/"))!;

            local.Save("r1");
            other.Save("r9");
            local.Save("r2");

            // A new instance reads r2, so the second Save replaced r1 on disk.
            Assert.Equal("r2", OsTokenStore.TryCreate(directory, new Uri("http://127.0.0.1:5080/"))!.Load());
            Assert.Equal("r9", other.Load());
            if (!OperatingSystem.IsWindows())
                foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                    Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));

            // Clearing one server's token must leave the other's in place.
            local.Clear();
            Assert.Null(local.Load());
            Assert.Equal("r9", other.Load());
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }
}
