/*
 * Keeps one server's refresh token in a file under the app's data directory. Each server gets its
 * own file, named from a hash of its address, so signing in to a second server does not replace
 * the first one's token. On Unix the file is readable and writable by the user alone.
 */
using System.Security.Cryptography;
using System.Text;

namespace Raltalix.Client;

/// <summary>
/// <see cref="ITokenStore"/> em arquivo, na pasta de dados do app, só o usuário lê e grava.
/// </summary>
public sealed class OsTokenStore : ITokenStore
{
    private readonly string _path;

    private OsTokenStore(string path) => _path = path;

    /// <summary>
    /// The store for this server, or null when the data directory cannot be created; the caller
    /// then keeps the token another way.
    /// </summary>
    public static ITokenStore? TryCreate(string dataDirectory, Uri server)
    {
        // Example: http://127.0.0.1:5080/ and https://tasks.example/ hash to two different files
        // under tokens/.
        var directory = Path.Combine(dataDirectory, "tokens");
        var name = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(server.AbsoluteUri)))[..32].ToLowerInvariant();
        try
        {
            Directory.CreateDirectory(directory);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
        return new OsTokenStore(Path.Combine(directory, name + ".token"));
    }

    public string? Load()
    {
        // An empty file counts as no token, so an interrupted save does not resume with "".
        var token = File.Exists(_path) ? File.ReadAllText(_path).Trim() : null;
        return string.IsNullOrEmpty(token) ? null : token;
    }

    public void Save(string refreshToken)
    {
        // The file is created and narrowed to the user before the token is written into it, so
        // the token is never readable by others, not even for a moment.
        using var file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.None);
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(file.SafeFileHandle, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        file.Write(Encoding.UTF8.GetBytes(refreshToken));
    }

    public void Clear() => File.Delete(_path);
}
