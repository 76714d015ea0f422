/*
 * Static helpers that toggle Markdown around a selection. Each method first clamps and orders the
 * range through Order, then rebuilds the text from the parts before, inside and after it, and
 * returns a TextEdit with the selection to apply. They share no state; Code falls back to Wrap
 * when the selection is on one line.
 */
namespace Raltalix.Views;

public static class RichEditing
{
    public static TextEdit Wrap(string text, int start, int end, string mark)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        // Marks just outside the selection are removed, the later one first so start stays valid:
        // "a**b**c" with 3..4 becomes "abc" with 1..2.
        if (start >= mark.Length && end + mark.Length <= text.Length
            && text.AsSpan(start - mark.Length, mark.Length).SequenceEqual(mark)
            && text.AsSpan(end, mark.Length).SequenceEqual(mark)) return new(text.Remove(end, mark.Length).Remove(start - mark.Length, mark.Length), start - mark.Length, end - mark.Length);
        var selected = text[start..end];
        // A selection that already includes both marks is unwrapped in place; its end moves back
        // by two marks.
        if (selected.Length >= mark.Length * 2 && selected.StartsWith(mark, StringComparison.Ordinal) && selected.EndsWith(mark, StringComparison.Ordinal)) return new(text[..start] + selected[mark.Length..^mark.Length] + text[end..], start, end - mark.Length * 2);
        while (start < end && char.IsWhiteSpace(text[start])) start++;
        while (end > start && char.IsWhiteSpace(text[end - 1])) end--;
        // Whitespace at the edges of the selection is left outside the marks, so a blank selection
        // becomes a caret between two marks.
        return new(text[..start] + mark + text[start..end] + mark + text[end..], start + mark.Length, end + mark.Length);
    }
    public static TextEdit Code(string text, int start, int end)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        if (!text[start..end].Contains('\n')) return Wrap(text, start, end, "`");
        // Fences need their own lines, so a newline is added only where the character next to the
        // range isn't one.
        var pre = start > 0 && text[start - 1] != '\n' ? "\n" : "";
        var post = end < text.Length && text[end] != '\n' ? "\n" : "";
        var block = pre + "```\n" + text[start..end] + "\n```" + post;
        // Four is the length of "```\n", so the selection covers the original content.
        var caret = start + pre.Length + 4;
        return new(text[..start] + block + text[end..], caret, caret + (end - start));
    }
    public static TextEdit Link(string text, int start, int end)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        var selected = text[start..end].Trim();
        // An http or https URL becomes the link target, with the caret inside the empty brackets.
        if (Uri.TryCreate(selected, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            var result = "[](" + selected + ")";
            return new(text[..start] + result + text[end..], start + 1, start + 1);
        }
        var link = "[" + selected + "](https://)";
        var href = start + selected.Length + 3;
        return selected.Length == 0 ? new(text[..start] + link + text[end..], start + 1, start + 1) : new(text[..start] + link + text[end..], href, href + "https://".Length);
    }
    public static TextEdit Prefix(string text, int start, int end, string prefix)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        var lineStart = text.LastIndexOf('\n', Math.Max(0, start - 1)) + 1;
        // At index 0 LastIndexOf could still find a newline at position 0, so the line start is
        // set to 0.
        if (start == 0) lineStart = 0;
        var lineEnd = text.IndexOf('\n', end);
        if (lineEnd < 0) lineEnd = text.Length;
        var lines = text[lineStart..lineEnd].Split('\n');
        var numbered = prefix == "1. ";
        string Marker(int i) => numbered ? (i + 1) + ". " : prefix;
        bool IsPrefixed(string line, int i) => numbered ? System.Text.RegularExpressions.Regex.IsMatch(line, @"^\d{1,3}\. ") : line.StartsWith(prefix, StringComparison.Ordinal);
        // Markers are removed only if every non-empty line has one; with no such lines this is
        // false, so markers are added.
        var remove = lines.Where(l => l.Length > 0).Select(IsPrefixed).DefaultIfEmpty(false).All(h => h);
        // Blank lines in a range of several lines get no marker, but a single empty line does.
        var result = string.Join('\n', lines.Select((line, i) => remove ? numbered ? System.Text.RegularExpressions.Regex.Replace(line, @"^\d{1,3}\. ", "") : line.StartsWith(prefix, StringComparison.Ordinal) ? line[prefix.Length..] : line : (line.Length == 0 && lines.Length > 1 ? line : Marker(i) + line)).ToArray());
        var replacedLength = result.Length;
        var replaced = text[..lineStart] + result + text[lineEnd..];
        return start == end ? new(replaced, lineStart + replacedLength, lineStart + replacedLength) : new(replaced, lineStart, lineStart + replacedLength);
    }
    public static TextEdit Table(string text, int start, int end)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        var c = Raltalix.Core.Localization.L.T("Coluna");
        // This keeps a blank line before the table: two newlines mid-line, one after a single
        // newline.
        var pre = start > 0 && text[start - 1] != '\n' ? "\n\n" : start > 0 && (start < 2 || text[start - 2] != '\n') ? "\n" : "";
        var post = end < text.Length && text[end] != '\n' ? "\n" : "";
        var table = $"| {c} 1 | {c} 2 |\n|---|---|\n|  |  |\n|  |  |";
        // Skipping "| " selects the first header, the localized word plus " 1".
        var caret = start + pre.Length + 2;
        return new(text[..start] + pre + table + post + text[end..], caret, caret + c.Length + 2);
    }
    public static TextEdit Insert(string text, int start, int end, string value)
    {
        text ??= string.Empty;
        (start, end) = Order(text, start, end);
        return new(text[..start] + value + text[end..], start + value.Length, start + value.Length);
    }
    /// <summary>
    /// Both ends are clamped into the text and swapped if reversed, so a backwards selection still
    /// works.
    /// </summary>
    private static (int, int) Order(string text, int start, int end)
    {
        start = Math.Clamp(start, 0, text.Length);
        end = Math.Clamp(end, 0, text.Length);
        return start <= end ? (start, end) : (end, start);
    }
}
