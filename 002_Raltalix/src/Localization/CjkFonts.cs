/*
 * Declares font families under the fonts:cjk key and a fallback chain that uses them. The fonts
 * themselves are downloaded from appBase only when a language or emoji needs them. Each download
 * is added to a single RuntimeFontCollection, which is registered with FontManager the first time.
 * Nothing is downloaded when a system font already has a glyph for a sample character. Loaded
 * holds the files that are downloading or already loaded and is cleared for a file whose download
 * fails.
 */
using Avalonia.Media;
using Avalonia.Media.Fonts;
using Raltalix.Services;

namespace Raltalix.Localization;

/// <summary>
/// Fonts for Chinese, Japanese, Korean, Arabic, Hebrew and Devanagari, and a color
/// emoji font, are downloaded only when needed and registered under their own key.
/// </summary>
public static class CjkFonts
{
	/// <summary>
	/// The part before # matches RuntimeFontCollection.Key, and the part after names the family
	/// inside the downloaded file.
	/// </summary>
	public static readonly FontFamily Chinese = new("fonts:cjk#Noto Sans SC");
	public static readonly FontFamily Japanese = new("fonts:cjk#Noto Sans JP");
	public static readonly FontFamily Korean = new("fonts:cjk#Noto Sans KR");
	public static readonly FontFamily Arabic = new("fonts:cjk#Noto Sans Arabic");
	public static readonly FontFamily Hebrew = new("fonts:cjk#Noto Sans Hebrew");
	public static readonly FontFamily Devanagari = new("fonts:cjk#Noto Sans Devanagari");

	// IBM Plex Mono - the app's own mono font.
	public static readonly FontFamily Symbols = new("avares://Raltalix/Assets/Fonts#IBM Plex Mono");

	public static readonly FontFamily Emoji = new("fonts:cjk#Twemoji Mozilla");

	/// <summary>The platforms' color emoji fonts, with Twemoji as the last resort.</summary>
	public static readonly FontFamily ColorEmoji = new("Segoe UI Emoji, Apple Color Emoji, Noto Color Emoji, fonts:cjk#Twemoji Mozilla");

	private static readonly HashSet<string> Loaded = [];
	private static RuntimeFontCollection? _collection;
	private static bool _registered;

	/// <summary>
	/// Whether the character at index is drawn with Plex's outline rather than as
	/// a color emoji: always for ❌, and for a few symbols followed by the emoji
	/// variation selector.
	/// </summary>
	public static bool PlexDrawsInsteadOfEmoji(string text, int index)
	{
		var code = text[index];
		if (code == '\u274c')
			return true;
		var selector = index + 1 < text.Length && text[index + 1] == '\ufe0f';
		return selector && (code is '\u00a9' or '\u00ae' or '\u2122' or '\u21a9' or '\u21aa' or >= '\u2194' and <= '\u2199');
	}

	/// <summary>App-level fallback chain for the text blocks.</summary>
	public static FontFallback[] Fallbacks => new[]
	{
		new FontFallback { FontFamily = Symbols },
		new FontFallback { FontFamily = Chinese },
		new FontFallback { FontFamily = Japanese },
		new FontFallback { FontFamily = Korean },
		new FontFallback { FontFamily = Arabic },
		new FontFallback { FontFamily = Hebrew },
		new FontFallback { FontFamily = Devanagari },
		new FontFallback { FontFamily = Emoji },
	};

	/// <summary>Downloads the font the newly selected language needs, if any.</summary>
	public static Task EnsureAsync(string language, Uri? appBase) => (language switch
	{
		"zh-Hans" => ("fonts/NotoSansSC-Regular.otf", '中'),
		"ja" => ("fonts/NotoSansJP-Regular.otf", 'あ'),
		"ko" => ("fonts/NotoSansKR-Regular.otf", '한'),
		"ar" => ("fonts/NotoSansArabic-Regular.ttf", 'ع'),
		"he" => ("fonts/NotoSansHebrew-Regular.ttf", 'א'),
		"hi" => ("fonts/NotoSansDevanagari-Regular.ttf", 'क'),
		_ => ((string?)null, ' '),
	}) is (var file, var sample) && file != null ? LoadAsync(file, sample, appBase, language) : Task.CompletedTask;

	/// <summary>
	/// The task is cached, so callers share one download and its result.
	/// </summary>
	private static Task<bool>? _emoji;

	/// <summary>
	/// Loads Twemoji Mozilla unless the system already has a color emoji font;
	/// a failed attempt is retried on the next call.
	/// </summary>
	public static Task<bool> EnsureEmojiAsync(Uri? appBase)
	{
		// A completed failure is dropped so the next call downloads again; a running task or a
		// success is returned as it is.
		if (_emoji is { IsCompleted: true, Result: false })
			_emoji = null;
		return _emoji ??= LoadAsync("fonts/TwemojiMozilla.ttf", 0x1F600, appBase, "emoji");
	}

	/// Each font is downloaded once; a failed attempt allows another.
	private static async Task<bool> LoadAsync(string file, int sample, Uri? appBase, string label)
	{
		// the platform's own font covers the script already - no download
		if (Loaded.Contains(file) || SystemHasGlyph(sample))
			return true;
		// No base address means no download, and the file is not marked, so a later call can still
		// try.
		if (appBase is null) return false;
		// Marked before the await, so a call for the same file while the download runs returns
		// true without waiting.
		Loaded.Add(file);
		try
		{
			using var http = new HttpClient { BaseAddress = appBase, Timeout = TimeSpan.FromMinutes(2) };
			var bytes = await http.GetByteArrayAsync(file);
			// The stream only has to last until the typeface is read, so it is disposed after Add.
			await using var stream = new MemoryStream(bytes);
			(_collection ??= new()).Add(stream);
			// The collection is registered once, and fonts added later go into the same registered
			// instance.
			if (!_registered)
			{
				FontManager.Current.AddFontCollection(_collection);
				_registered = true;
			}
			return true;
		}
		catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
		{
			// Unmarking allows a retry; exceptions other than these two propagate to the caller.
			Loaded.Remove(file);
			ErrorLog.Write($"Falha ao baixar a fonte de {label}", ex);
			return false;
		}
	}

	/// <summary>
	/// Whether the platform has a font for the character; a match on Plex doesn't count.
	/// </summary>
	private static bool SystemHasGlyph(int sample) =>
		FontManager.Current.TryMatchCharacter(sample, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal, null, null, out var typeface) &&
		!typeface.FontFamily.Name.Contains("Plex", StringComparison.OrdinalIgnoreCase);

	private sealed class RuntimeFontCollection : FontCollectionBase
	{
		/// <summary>
		/// Must match the fonts:cjk prefix in the family names above, or they will not resolve to
		/// these fonts.
		/// </summary>
		public override Uri Key { get; } = new("fonts:cjk");
		/// <summary>
		/// The result of TryAddGlyphTypeface is discarded, so LoadAsync reports success whenever
		/// the download succeeded.
		/// </summary>
		public void Add(Stream stream) => TryAddGlyphTypeface(stream, out _);
	}
}
