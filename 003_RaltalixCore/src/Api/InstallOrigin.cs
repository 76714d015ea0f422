/*
 * Keeps a campaign origin for this install: Set stores the Normalize result, and Parameters
 * decodes that stored string back into pairs through the same Parse step, so values round-trip.
 */
namespace Raltalix.Core.Api;

/// <summary>
/// Campaign origin captured from a ?utm_ referrer and carried as the X-Raltalix-Origin header.
/// Only the known campaign markers are kept, each once, in a fixed order.
/// </summary>
public static class InstallOrigin
{
    public const string Header = "X-Raltalix-Origin";

    /// <summary>
    /// Null until Set gets a referrer with a non-empty utm_source; one static value shared across
    /// the process.
    /// </summary>
    public static string? Current { get; private set; }

    /// <summary>Normalize a raw referrer and hold it for this install.</summary>
    public static void Set(string? referrer) => Current = Normalize(referrer);

    /// <summary>The held origin as url parameters, or none when nothing is held.</summary>
    public static IEnumerable<KeyValuePair<string, string>> Parameters()
        => Current is { } query ? Parse(query) : [];

    /// <summary>
    /// Normalize a raw referrer the way it travels: allowlisted markers, re-encoded; null
    /// unless the source marker is present.
    /// </summary>
    public static string? Normalize(string? referrer)
    {
        if (string.IsNullOrWhiteSpace(referrer)) return null;
        var pairs = Parse(referrer).ToList();
        // Without a source the other markers are dropped too, so a referrer with only utm_medium
        // gives null.
        if (!pairs.Any(p => p.Key == "utm_source")) return null;
        return string.Join('&',
            pairs.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}"));
    }

    private static IEnumerable<KeyValuePair<string, string>> Parse(string query)
    {
        // Empty values are dropped before grouping, and the first remaining value per key wins, so
        // ?utm_source=news+letter&utm_medium=email&utm_source=x normalizes to
        // utm_source=news%20letter&utm_medium=email.
        var pairs = query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .Where(parts => parts.Length == 2)
            .Select(parts => (Key: Unescape(parts[0]), Value: Unescape(parts[1]).Trim()))
            .Where(p => p.Value.Length > 0)
            .GroupBy(p => p.Key, p => p.Value)
            .ToDictionary(g => g.Key, g => g.First());
        foreach (var key in Keys)
            if (pairs.TryGetValue(key, out var value))
                yield return new(key, value);
    }

    private static string Unescape(string value)
    {
        // Plus is read as a space; if unescaping throws UriFormatException the raw text is kept.
        try { return Uri.UnescapeDataString(value.Replace('+', ' ')); }
        catch (UriFormatException) { return value; }
    }

    public static readonly string[] Keys = ["utm_source", "utm_medium", "utm_campaign"];
}
