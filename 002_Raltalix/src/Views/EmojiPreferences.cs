/*
 * Keeps the skin tone and the recents list in static fields that load lazily from ClientSettings
 * on first read, and saves every change back through ClientSettings at once. After that first read
 * the cached values are used, so settings changed elsewhere later are not reread.
 */
using Raltalix.Localization;
using Raltalix.Services;

namespace Raltalix.Views;

/// <summary>Remembered emoji preferences, shared by every picker: the skin tone (Discord-style) and the most recently used emoji,
/// stored base-form in order, most recent first.</summary>
public static class EmojiPreferences
{
    /// <summary>How many recently used emoji are remembered and shown.</summary>
    public const int MaxRecent = 16;

    /// <summary>
    /// Null means not loaded yet, for both fields.
    /// </summary>
    private static List<string>? _recent;
    private static int? _tone;

    /// <summary>Recently used emoji, base form, most recent first.</summary>
    public static IReadOnlyList<string> Recent => _recent ??= [.. ClientSettings.Load().RecentEmojis.Take(MaxRecent)];

    /// <summary>The active skin-tone index (0 = none, 1-5 = light → dark).</summary>
    public static int Tone => _tone ??= ClientSettings.Load().EmojiSkinTone;

    /// <summary>Remember a picked emoji (base form for toned variants) at the top of the recents list.</summary>
    public static void Used(string emoji)
    {
        var plain = StripTone(emoji);
        // For recents [A, B, C], using B gives [B, A, C], and an emoji already listed moves to the
        // front instead of repeating. Past 16 entries the oldest drops off.
        var recent = Recent.Where(e => e != plain).Prepend(plain).Take(MaxRecent).ToList();
        _recent = recent;
        var settings = ClientSettings.Load();
        settings.RecentEmojis = recent;
        settings.Save();
    }

    /// <summary>Change the skin tone (0 = none, 1-5 = light → dark) and persist it.</summary>
    public static void SetTone(int tone)
    {
        _tone = tone;
        var settings = ClientSettings.Load();
        settings.EmojiSkinTone = tone;
        settings.Save();
    }

    /// <summary>The base (toneless) form of an emoji — recents are stored in this form (Discord-style).</summary>
    public static string StripTone(string emoji)
    {
        // This tries tones 1 to 5 on every toneable entry. Input matching none of them is returned
        // unchanged, whether base, untoned or unknown.
        foreach (var entry in EmojiCatalog.All)
            if (EmojiCatalog.HasTones(entry.Emoji) && Enumerable.Range(1, 5).Any(t => EmojiCatalog.WithTone(entry.Emoji, t) == emoji))
                return entry.Emoji;
        return emoji;
    }
}
