using System.Globalization;
using System.Text;

namespace Raltalix.Core.Services;

/// <summary>
/// How typed text is compared: without case or accents, word by word, so "Reunião" finds
/// "reuniao" and every term of a query has to be found.
/// </summary>
public static class TaskSearch
{
    /// <summary>Lower case, accents dropped, runs of white space made one space, trimmed.</summary>
    public static string Normalize(string text)
    {
        var plain = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                plain.Append(char.IsWhiteSpace(c) ? ' ' : char.ToLowerInvariant(c));
        return string.Join(' ', plain.ToString().Normalize(NormalizationForm.FormC)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>The distinct normalized words of a query; none for a blank one.</summary>
    public static IReadOnlyList<string> Terms(string? query) =>
        string.IsNullOrWhiteSpace(query) ? [] : Normalize(query).Split(' ').Distinct().ToList();
}
