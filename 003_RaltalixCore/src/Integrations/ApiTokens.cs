using System.Security.Cryptography;
using System.Text;
using Raltalix.Core.Api;

namespace Raltalix.Core.Integrations;

/// <summary>Token shape and the access rules — shared so the hashing of an inbound token and a stored token agree by construction.</summary>
public static class ApiTokens
{
    /// <summary>Every token starts with this, so a leaked string is recognizable as one.</summary>
    public const string Marker = "frg_";

    /// <summary>The first characters kept un-hashed, shown on the page so a token can be told apart.</summary>
    public const int PrefixLength = 12;

    /// <summary>The most a token can be named — a label, not a description.</summary>
    public const int MaxNameLength = 60;

    /// <summary>The most tokens a single user may hold.</summary>
    public const int MaxPerUser = 20;

    /// <summary>Ten years — the longest expiry a token may be given.</summary>
    public const int MaxExpiresInDays = 3650;

    /// <summary>A fresh token: the marker plus 32 random bytes, URL-safe so it survives a header, a query string, and a password manager.</summary>
    public static string NewToken() => Marker + Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>Whether a value is shaped like one of ours — the cheap first test before touching the database.</summary>
    public static bool LooksLikeToken(string? value) => value is not null && value.Length > 20 && value.StartsWith(Marker, StringComparison.Ordinal);

    /// <summary>The storage form — only this is kept, so the raw value is unrecoverable afterward by design.</summary>
    public static string Hash(string token) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(token)));

    /// <summary>The display form.</summary>
    public static string Prefix(string token) => token[..PrefixLength];

    /// <summary>Whether an access grant covers a method — <c>Write</c> is everything.</summary>
    public static bool Allows(ApiTokenAccess access, string httpMethod) =>
        access == ApiTokenAccess.Write || httpMethod is "GET" or "HEAD";
}
