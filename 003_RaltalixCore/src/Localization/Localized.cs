namespace Raltalix.Core.Localization;

/// <summary>A template-based localized string with arguments, translated by <see cref="L.Format"/>.</summary>
public sealed record Localized(string Template, params object?[] Args)
{
    /// <summary>Translates into a language code; phrase and date arguments are rendered in that language too.</summary>
    public string In(string language) => L.Format(language, Template, Args.Select(arg => arg switch
    {
        Phrase phrase => L.In(language, phrase.Text),
        DateOnly day => L.LongDate(day, L.Resolve(language)),
        _ => arg
    }).ToArray());
}

/// <summary>A catalog source phrase, translated when passed as an argument to a <see cref="Localized"/>.</summary>
public sealed record Phrase(string Text);
