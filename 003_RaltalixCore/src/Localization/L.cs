using System.Globalization;

namespace Raltalix.Core.Localization;

/// <summary>A language the app offers, by its code and its own name.</summary>
public record LanguageInfo(string Code, string NativeName);

/// <summary>
/// The texts of the code are written in Portuguese and there is no translation catalog, so a text
/// stays as written in every language; the language chooses how numbers and dates are formatted.
/// The current language follows the async flow, falling back to <see cref="DefaultLanguage"/>.
/// </summary>
public static class L
{
    private static readonly AsyncLocal<string?> FlowLanguage = new();

    public static IReadOnlyList<LanguageInfo> Languages { get; } =
    [
        new("pt", "Português"), new("en", "English"), new("es", "Español"),
        new("zh-Hans", "中文"), new("ja", "日本語"), new("ko", "한국어"),
        new("ar", "العربية"), new("he", "עברית"), new("hi", "हिन्दी"),
    ];

    public static string DefaultLanguage { get; set; } = "pt";

    /// <summary>The language of this async flow, or the default one.</summary>
    public static string Current
    {
        get => FlowLanguage.Value ?? DefaultLanguage;
        set => FlowLanguage.Value = Resolve(value);
    }

    /// <summary>The offered language nearest to a code: "pt-BR" gives "pt", "zh-CN" gives "zh-Hans", unknown gives the default.</summary>
    public static string Resolve(string code)
    {
        if (Languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase)) is { } exact)
            return exact.Code;
        var prefix = code.Split('-', '_')[0];
        return Languages.FirstOrDefault(l => l.Code.Split('-')[0].Equals(prefix, StringComparison.OrdinalIgnoreCase))?.Code
            ?? DefaultLanguage;
    }

    public static CultureInfo Culture(string language) => CultureInfo.GetCultureInfo(language == "pt" ? "pt-BR" : language);

    /// <summary>Marks a text kept for later, translated where it is shown (with T); gives it as written.</summary>
    public static string Key(string text) => text;

    /// <summary>The text in the current language, with its {0} arguments filled in.</summary>
    public static string T(string template, params object?[] args) => Format(Current, template, args);

    public static string In(string language, string template, params object?[] args) => Format(language, template, args);

    public static string Format(string language, string template, object?[] args) =>
        args.Length == 0 ? template : string.Format(Culture(language), template, args);

    public static string LongDate(DateOnly date, string? language = null) =>
        date.ToString("D", Culture(language ?? Current));

    public static string ShortDate(DateOnly date) => date.ToString("d", Culture(Current));

    public static string ShortDateTime(DateTime time) => time.ToString("g", Culture(Current));

    public static string LongDateTime(DateTime time) => time.ToString("f", Culture(Current));
}
