/*
 * Turns the notation into blocks and styled runs. Parse walks the text line by line and tries each
 * block form in a fixed order. Lines that match no form are gathered into paragraphs, and each
 * block's inline text goes to ParseInlines. ParseInto scans a string once, character by character:
 * it emits plain runs and recurses into marked spans, so nested styles combine as flags, and
 * TryDelimited finds the closing mark for emphasis. ToPlain reparses and flattens the blocks to
 * text, and TaskMarkdown and ImageMarkdown write tokens that the generated regexes read back.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Raltalix.Core.Services;

/// <summary>
/// A cheap, Markdown-ish rich-text subset for user-authored prose — task descriptions,
/// status updates and journal comments are all one <i>paragraph</i> each, so the full
/// CommonMark pipeline would be dead weight there.
///   inline:  **bold** · *italic* · ~~strike~~ · `code` · [text](link)
///            · bare URLs · #[title](guid) task references · @[name](guid) mentions
///   blocks:  # heading · - / 1. list · > quote · --- rule · ``` code fence
///            · | pipe | table | · ![alt](attachment:guid) image
/// </summary>
public sealed record RichInline(
    string Text,
    RichStyle Style = RichStyle.None,
    string? Link = null,             // URL, or task:{guid} for an internal link
    Guid? MentionId = null);        // set for a @mention (Text is the display form "@name")

/// <summary>
/// One parsed block. Which properties carry data depends on Kind: Inlines for paragraphs, headings,
/// list items and quotes; Level for headings and list items; Code for code blocks; Rows and Align
/// for tables; AttachmentId and Alt for images. A Rule block carries nothing beyond its Kind.
/// </summary>
public sealed class RichBlock
{
    public RichBlockKind Kind { get; init; }
    /// <summary>
    /// Empty for Code, Rule, Table and Image blocks; table cells hold their runs in Rows instead.
    /// </summary>
    public IReadOnlyList<RichInline> Inlines { get; init; } = [];

    // List items
    public int Level { get; init; }
    /// <summary>
    /// True when the marker starts with a digit, as in "1." or "12)".
    /// </summary>
    public bool Ordered { get; init; }
    /// <summary>
    /// ToPlain writes this back unchanged for ordered items, so "3)" stays "3)" rather than being
    /// renumbered.
    /// </summary>
    public string? Marker { get; init; }          // "3." / "-" as written
    /// <summary>
    /// True for "[x]" or "[X]", false for "[ ]".
    /// </summary>
    public bool? Checked { get; init; }           // null on bullets and ordinary list lines

    // Code fences
    public string? Code { get; init; }

    // Tables
    public IReadOnlyList<IReadOnlyList<IReadOnlyList<RichInline>>> Rows { get; init; } = [];
    /// <summary>
    /// Rows[0] is the header row. Align has one entry per cell of the separator row, and Parse does
    /// not pad or cut rows to that count.
    /// </summary>
    public IReadOnlyList<RichAlign> Align { get; init; } = [];

    // Images
    public Guid? AttachmentId { get; init; }
    /// <summary>
    /// The bracket text of the image line, which may be empty.
    /// </summary>
    public string? Alt { get; init; }
}

public static partial class RichText
{
    /// <summary>Task references look like <c>#[install the Alpacas](guid)</c> and parse to a
    /// link with this scheme in front of the task's id.</summary>
    public const string TaskScheme = "task:";

    /// <summary>Splits the text into blocks: paragraphs, headings, list items, quotes, rules,
    /// code, tables and images.</summary>
    public static IReadOnlyList<RichBlock> Parse(string? text)
    {
        // Normalising to "\n" lets every later check treat CRLF and CR input alike. Null becomes
        // one empty line, which yields no blocks.
        var lines = (text ?? string.Empty).ReplaceLineEndings("\n").Split('\n');
        var blocks = new List<RichBlock>();
        // Consecutive lines that match no block form collect here and become one paragraph when a
        // blank line or another block interrupts them.
        var paragraph = new List<string>();

        // Adds the pending lines as one Paragraph block, joined with "\n" so the line breaks
        // survive into the inlines, and does nothing when none are pending.
        static void Flush(ref List<string> paragraph, List<RichBlock> blocks)
        {
            if (paragraph.Count == 0) return;
            blocks.Add(new RichBlock { Kind = RichBlockKind.Paragraph, Inlines = ParseInlines(string.Join('\n', paragraph)) });
            paragraph.Clear();
        }

        // Handlers that consume several lines leave i on their last line, or step back one, so the
        // loop's i++ lands on the first unread line.
        for (int i = 0; i < lines.Length; i++)
        {
            var raw = lines[i];
            var trimmed = raw.Trim();

            // A blank line ends a paragraph but produces no block of its own.
            if (trimmed.Length == 0) { Flush(ref paragraph, blocks); continue; }

            // Code fence: everything until the closing fence is taken verbatim
            if (trimmed.StartsWith("```", StringComparison.Ordinal))
            {
                Flush(ref paragraph, blocks);
                var code = new List<string>();
                // Any text after the opening fence, such as a language tag, is dropped. The loop
                // stops on the closing fence, and the outer i++ then skips it. Without a closing
                // fence the rest of the text becomes code.
                for (i++; i < lines.Length && !lines[i].Trim().StartsWith("```", StringComparison.Ordinal); i++)
                    code.Add(lines[i]);
                blocks.Add(new RichBlock { Kind = RichBlockKind.Code, Code = string.Join('\n', code) });
                continue;
            }

            // A still-drawn ASCII table (box-drawing glyphs) keeps its shape verbatim
            if (IsBoxLine(raw))
            {
                Flush(ref paragraph, blocks);
                var drawn = new List<string>();
                // Stops on the first line without a box glyph; i-- puts i back on the last drawn
                // line.
                for (; i < lines.Length && IsBoxLine(lines[i]); i++) drawn.Add(lines[i].TrimEnd());
                i--;
                blocks.Add(new RichBlock { Kind = RichBlockKind.Code, Code = string.Join('\n', drawn) });
                continue;
            }

            // GitHub pipe table: a header row, a separator row of dashes/colons, then rows
            if (raw.Contains('|') && i + 1 < lines.Length && lines[i + 1].Contains('|') && TableSeparator().IsMatch(lines[i + 1]))
            {
                Flush(ref paragraph, blocks);
                // ":--:" gives Center, "--:" gives Right, and anything else, including ":--",
                // gives Left.
                var align = SplitRow(lines[i + 1]).Select(cell => cell.StartsWith(':') && cell.EndsWith(':') ? RichAlign.Center : cell.EndsWith(':') ? RichAlign.Right : RichAlign.Left).ToList();
                var rows = new List<IReadOnlyList<IReadOnlyList<RichInline>>> { ParseRow(raw) };
                // i += 2 skips the header and separator rows. Body rows continue while a line is
                // non-blank and contains a pipe.
                for (i += 2; i < lines.Length && lines[i].Contains('|') && lines[i].Trim().Length > 0; i++) rows.Add(ParseRow(lines[i]));
                i--;
                blocks.Add(new RichBlock { Kind = RichBlockKind.Table, Rows = rows, Align = align });
                continue;
            }

            // ImageLine only matches a whole line with an attachment id in hyphenated hex form, so
            // Guid.Parse below gets a well-formed value.
            var image = ImageLine().Match(raw);
            if (image is { Success: true })
            {
                Flush(ref paragraph, blocks);
                blocks.Add(new RichBlock { Kind = RichBlockKind.Image, AttachmentId = Guid.Parse(image.Groups["id"].Value), Alt = image.Groups["alt"].Value });
                continue;
            }

            // An ATX heading line
            var heading = Heading().Match(raw);
            // Heading requires whitespace after the hashes, so a line starting with a task
            // reference "#[" or a "#tag" is never taken for a heading.
            if (heading is { Success: true })
            {
                Flush(ref paragraph, blocks);
                blocks.Add(new RichBlock { Kind = RichBlockKind.Heading, Level = heading.Groups["marks"].Length, Inlines = ParseInlines(heading.Groups["text"].Value) });
                continue;
            }

            // A horizontal rule: three or more dashes, asterisks or underscores, alone on a line
            if (Rule().IsMatch(raw))
            {
                Flush(ref paragraph, blocks);
                blocks.Add(new RichBlock { Kind = RichBlockKind.Rule });
                continue;
            }

            // A list item: marker, then text. Markers are "-", "*", "+","•" or "N." / "N)"
            var item = ListItem().Match(raw);
            if (item is { Success: true })
            {
                Flush(ref paragraph, blocks);
                var marker = item.Groups["marker"].Value;
                var check = item.Groups["check"];
                // Spaces count 1 and tabs count 4, halved: four spaces gives level 2, one tab
                // gives level 2, and three spaces gives 1. Levels are capped at 6.
                var level = item.Groups["indent"].Value.Sum(c => c == '\t' ? 4 : 1) / 2;
                blocks.Add(new RichBlock
                {
                    Kind = RichBlockKind.ListItem,
                    Level = Math.Min(level, 6),
                    Ordered = char.IsDigit(marker[0]),
                    Marker = marker,
                    Checked = check.Success ? (check.Value is "x" or "X") : null,
                    Inlines = ParseInlines(item.Groups["text"].Value)
                });
                continue;
            }

            // A run of lines starting with "> " is one quote
            var quote = Quote().Match(raw);
            if (quote is { Success: true })
            {
                Flush(ref paragraph, blocks);
                var quoted = new List<string>();
                // Consumes every following line that also matches Quote. A line of just ">"
                // continues the quote, while a blank line ends it.
                while (i < lines.Length)
                {
                    var q = Quote().Match(lines[i]);
                    if (q is not { Success: true }) break;
                    quoted.Add(q.Groups["text"].Value);
                    i++;
                }
                // Steps back so the for's increment lands on the first non-quote line.
                i--;
                blocks.Add(new RichBlock { Kind = RichBlockKind.Quote, Inlines = ParseInlines(string.Join('\n', quoted)) });
                continue;
            }

            // The raw line is kept with its indentation. Inline parsing sees it joined to its
            // neighbours by "\n", and emphasis cannot cross that break.
            paragraph.Add(raw);
        }
        Flush(ref paragraph, blocks);
        return blocks;
    }

    public static IReadOnlyList<RichInline> ParseInlines(string text)
    {
        var output = new List<RichInline>();
        ParseInto(text, RichStyle.None, output);
        return output;
    }

    /// <summary>Flattened representation for contexts where inlines are discarded: email, search
    /// snippets, notifications.</summary>
    public static string ToPlain(string? text)
    {
        var sb = new StringBuilder();
        foreach (var block in Parse(text))
        {
            // Blocks are separated by one newline. The check is on the buffer length, so a first
            // block that produces no text adds no leading newline.
            if (sb.Length > 0) sb.Append('\n');
            switch (block.Kind)
            {
                case RichBlockKind.Code: sb.Append(block.Code); break;
                case RichBlockKind.Rule: sb.Append("---"); break;
                // An image becomes a fixed marker followed by its alt text; the attachment id is
                // dropped.
                case RichBlockKind.Image: sb.Append("🖼\uFE0F ").Append(block.Alt); break;
                // One output line per row, header included, with cells joined by " | ". The
                // separator row is not reproduced.
                case RichBlockKind.Table: sb.AppendJoin('\n', block.Rows.Select(row => string.Join(" | ", row.Select(Plain)))); break;
                case RichBlockKind.ListItem:
                    // Two spaces per level, then "[x] " or "[ ] " for checkboxes, the written
                    // marker for ordered items, and "• " for bullets.
                    sb.Append(new string(' ', block.Level * 2))
                      .Append(block.Checked is { } done ? (done ? "[x] " : "[ ] ") : (block.Ordered ? block.Marker + " " : "• "))
                      .Append(Plain(block.Inlines));
                    break;
                // Paragraphs, headings and quotes lose their markers and keep only the inline
                // text, line breaks included.
                default: sb.Append(Plain(block.Inlines)); break;
            }
        }
        return sb.ToString();

        // Concatenates the run texts and writes a link's target in parentheses once, after the
        // last run sharing that target.
        static string Plain(IReadOnlyList<RichInline> inlines)
        {
            var b = new StringBuilder();
            for (int i = 0; i < inlines.Count; i++)
            {
                var inline = inlines[i];
                b.Append(inline.Text);
                if (inline.Link is { } link && !link.StartsWith(TaskScheme, StringComparison.Ordinal)
                    && (i + 1 == inlines.Count || inlines[i + 1].Link != link)
                    && !string.Equals(LinkText(inlines, i), link, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals($"https://{LinkText(inlines, i)}", link, StringComparison.OrdinalIgnoreCase))
                    b.Append(" (").Append(link).Append(')');
            }
            return b.ToString();
        }

        // Walks back from the last run while earlier runs share its Link and joins their texts.
        // For "[**a** b](u)" the runs "a" and " b" give "a b".
        static string LinkText(IReadOnlyList<RichInline> inlines, int last)
        {
            var first = last;
            while (first > 0 && inlines[first - 1].Link == inlines[last].Link) first--;
            return string.Concat(inlines.Skip(first).Take(last - first + 1).Select(inline => inline.Text));
        }
    }

    /// <summary>One recursive pass handles every nesting of the supported marks: a marked span is
    /// re-parsed for inner marks, plain runs accumulate into one <see cref="RichInline"/>.</summary>
    private static void ParseInto(string s, RichStyle style, List<RichInline> output)
    {
        // Unmarked characters gather here and become one run with the current style when a token
        // starts or the string ends.
        var plain = new StringBuilder();
        void Emit() { if (plain.Length > 0) { output.Add(new RichInline(plain.ToString(), style)); plain.Clear(); } }

        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];

            // A backslash before one of the markup characters yields that character verbatim
            if (c == '\\' && i + 1 < s.Length && "\\`*_~[]()#|>-+.!@".Contains(s[i + 1]))
            { plain.Append(s[i + 1]); i += 2; continue; }

            // Inline code first — its contents take no further markup
            if (c == '`')
            {
                int end = s.IndexOf('`', i + 1);
                // Needs at least one character and no line break before the closing backtick.
                // Otherwise the backtick matches no other rule and is kept as plain text.
                if (end > i + 1 && s.IndexOf('\n', i + 1, end - i - 1) < 0)
                {
                    Emit();
                    output.Add(new RichInline(s[(i + 1)..end], style | RichStyle.Code));
                    i = end + 1;
                    continue;
                }
            }

            // Task reference: #[install the Alpacas](guid) → a link with a "task:{guid}" target
            if (c == '#') { var task = TaskToken().Match(s, i); if (task is { Success: true } && task.Index == i) { Emit(); output.Add(new RichInline("#" + task.Groups["title"].Value, style, TaskScheme + task.Groups["id"].Value)); i += task.Length; continue; } }

            // @mention: @[name](userId) → the display text "@name" carrying the user's id
            if (c == '@') { var mention = Mentions.Token().Match(s, i); if (mention is { Success: true } && mention.Index == i) { Emit(); output.Add(new RichInline("@" + mention.Groups["name"].Value, style, null, Guid.Parse(mention.Groups["id"].Value))); i += mention.Length; continue; } }

            // Link: [text](url)
            if (c == '[')
            {
                // LinkToken only accepts http, https or mailto targets that stop at whitespace or
                // ")", and text without "]". Other bracket text falls through as plain characters.
                var link = LinkToken().Match(s, i);
                if (link is { Success: true } && link.Index == i)
                {
                    Emit();
                    var url = link.Groups["url"].Value;
                    // The link text keeps the style around it and takes the link's target
                    var start = output.Count;
                    ParseInto(link.Groups["text"].Value, style, output);
                    // Every run produced from the link text gets this target, including runs
                    // inside nested emphasis. Any link inside the text is overwritten by the outer
                    // one.
                    for (int j = start; j < output.Count; j++) output[j] = output[j] with { Link = url };
                    i += link.Length;
                    continue;
                }
            }

            // Bare URL, not already part of a word
            if ((c == 'H' || c == 'W' || c == 'h' || c == 'w') && (i == 0 || !char.IsLetterOrDigit(s[i - 1])))
            {
                var bare = BareUrl().Match(s, i);
                // BareUrl greedily takes everything up to whitespace or an angle bracket. TrimUrl
                // then drops trailing punctuation, and i advances by the trimmed length, so that
                // punctuation is scanned again as ordinary text.
                if (bare is { Success: true } && bare.Index == i && TrimUrl(bare.Value) is { Length: > 4 } url)
                {
                    Emit();
                    output.Add(new RichInline(url, style, url.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? $"https://{url}" : url));
                    i += url.Length;
                    continue;
                }
            }

            // Double marks are tried before single ones, so "**x**" is bold and not italic nested
            // in italic. The underscore forms require word boundaries, which leaves snake_case
            // names untouched.
            if (TryDelimited(s, i, "**", false, out var inner, out var next) || TryDelimited(s, i, "__", true, out inner, out next))
            {
                Emit();
                ParseInto(inner, style | RichStyle.Bold, output);
                i = next;
                continue;
            }
            if (TryDelimited(s, i, "~~", false, out inner, out next))
            {
                Emit();
                ParseInto(inner, style | RichStyle.Strike, output);
                i = next;
                continue;
            }
            if (TryDelimited(s, i, "*", false, out inner, out next) || TryDelimited(s, i, "_", true, out inner, out next))
            {
                Emit();
                ParseInto(inner, style | RichStyle.Italic, output);
                i = next;
                continue;
            }

            // Any character that opened no token is kept as is.
            plain.Append(c);
            i++;
        }
        Emit();
    }

    /// <summary>
    /// Tests whether mark opens an emphasis span at i. On success, inner holds the text between the
    /// marks and next holds the index just past the closing mark. For "*a*" at 0, start is 1, the
    /// scan finds "*" at 2, inner is "a" and next is 3.
    /// </summary>
    private static bool TryDelimited(string s, int i, string mark, bool wordBoundary, out string inner, out int next)
    {
        inner = string.Empty;
        next = i;
        if (string.CompareOrdinal(s, i, mark, 0, mark.Length) != 0) return false;

        int start = i + mark.Length;
        // The opening mark must be followed by a non-space character. A single mark may not be
        // followed by itself, so an unclosed "**x" is not read as italic.
        if (start >= s.Length || char.IsWhiteSpace(s[start]) || (mark.Length == 1 && s[start] == mark[0])) return false;
        // With wordBoundary set, "_" or "__" directly after a letter or digit cannot open, so
        // "a_b_c" stays plain.
        if (wordBoundary && i > 0 && char.IsLetterOrDigit(s[i - 1])) return false;

        // The scan starts one past start, so the enclosed text is never empty.
        for (int j = start + 1; j <= s.Length - mark.Length; j++)
        {
            // Emphasis never crosses a line break, so spans stay within one paragraph line.
            if (s[j] == '\n') return false;
            // Marks inside a closed code span are skipped, so "*a `*` b*" closes at the last
            // asterisk.
            if (s[j] == '`') { int end = s.IndexOf('`', j + 1); if (end > j) { j = end; continue; } }
            // For single marks, a doubled mark is stepped over as a pair. In "*a **b** c*" the
            // inner "**" cannot close the italic.
            if (mark.Length == 1 && j + 1 < s.Length && s[j] == mark[0] && s[j + 1] == mark[0]) { j++; continue; }
            if (string.CompareOrdinal(s, j, mark, 0, mark.Length) != 0) continue;
            // A closing mark right after whitespace does not count, and the search continues for a
            // later one.
            if (char.IsWhiteSpace(s[j - 1])) continue;

            int after = j + mark.Length;
            if (wordBoundary && after < s.Length && char.IsLetterOrDigit(s[after])) continue;

            inner = s[start..j];
            next = after;
            return true;
        }
        return false;
    }

    private static string TrimUrl(string url)
    {
        // Sentence punctuation is almost never part of the address itself
        while (url.Length > 0 && url[^1] is '.' or ',' or ';' or ':' or '!' or '?' or '\'' or '"' or '*' or '_' or '~' or ')')
        {
            if (url[^1] == ')' && url.Count(c => c == '(') >= url.Count(c => c == ')')) break; // Balanced parentheses are part of it
            url = url[..^1];
        }
        return url;
    }

    // --- Tables, lists, code, images, quotes ----------------------------------------------------

    private static List<string> SplitRow(string line)
    {
        // Removes at most one leading pipe, and one trailing pipe unless it is escaped. It then
        // splits on unescaped pipes and unescapes "\|" in each cell, so "| a | b\|c |" gives "a"
        // and "b|c".
        var trimmed = line.Trim();
        if (trimmed.StartsWith('|'))
            trimmed = trimmed[1..];
        if (trimmed.EndsWith('|') && !trimmed.EndsWith("\\|", StringComparison.Ordinal)) 
            trimmed = trimmed[..^1];
        return CellSplit().Split(trimmed).Select(cell => cell.Trim().Replace("\\|", "|")).ToList();
    }

    private static IReadOnlyList<IReadOnlyList<RichInline>> ParseRow(string line) =>
        SplitRow(line).Select(ParseInlines).ToList();

    /// <summary>
    /// True when any character lies in the Unicode Box Drawing or Block Elements range.
    /// </summary>
    private static bool IsBoxLine(string line)
    {
        foreach (var c in line)
            if (c is >= '\u2500' and <= '\u259F') return true;
        return false;
    }

    /// <summary>
    /// Matches rows of dash cells, each with optional colons, with optional outer pipes and any
    /// whitespace.
    /// </summary>
    [GeneratedRegex(@"^\s*\|?\s*:?-+:?\s*(\|\s*:?-+:?\s*)*\|?\s*$")] private static partial Regex TableSeparator();
    [GeneratedRegex(@"(?<!\\)\|")] private static partial Regex CellSplit();
    /// <summary>
    /// Allows up to three leading spaces, and the lazy text group leaves a closing run of "#" out
    /// of the heading text.
    /// </summary>
    [GeneratedRegex(@"^\s{0,3}(?<marks>#{1,6})\s+(?<text>.*?)(?:\s*(?<=\s)#+)?\s*$")] private static partial Regex Heading();
    /// <summary>
    /// The same character three or more times, with spaces allowed between, so "-*-" is not a rule.
    /// </summary>
    [GeneratedRegex(@"^\s{0,3}([-*_])(\s*\1){2,}\s*$")] private static partial Regex Rule();
    /// <summary>
    /// Ordered markers allow one to three digits, so a four-digit number followed by a dot stays
    /// paragraph text.
    /// </summary>
    [GeneratedRegex(@"^(?<indent>[ \t]*)(?<marker>[-*+•]|\d{1,3}[.)])\s+(?:\[(?<check>[ xX])\]\s+)?(?<text>.*)$")] private static partial Regex ListItem();
    [GeneratedRegex(@"^\s*!\[(?<alt>[^\]\n]*)\]\(attachment:(?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\)\s*$")] private static partial Regex ImageLine();
    [GeneratedRegex(@"\G#\[(?<title>[^\]\n]+)\]\((?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\)")] private static partial Regex TaskToken();

    /// <summary>The task link as it is stored, written back out exactly as parsed.</summary>
    public static string TaskMarkdown(string title, Guid taskId) =>
        $"#[{title.Replace("[", "(").Replace("]", ")").Replace("\n", " ")}]({taskId})";

    /// <summary>
    /// Replaces brackets and line breaks in the name, as TaskMarkdown does with the title, so the
    /// name fits the alt group of ImageLine and the line parses back as an Image block.
    /// </summary>
    public static string ImageMarkdown(string name, Guid attachmentId) =>
        $"![{name.Replace("[", "(").Replace("]", ")").Replace("\n", " ")}](attachment:{attachmentId})";
    /// <summary>
    /// Allows up to three leading spaces, and consumes at most one space after "&gt;".
    /// </summary>
    [GeneratedRegex(@"^\s{0,3}>\s?(?<text>.*)$")] private static partial Regex Quote();
    [GeneratedRegex(@"\[(?<text>[^\]\n]+)\]\((?<url>(?:https?://|mailto:)[^\s)]+)\)", RegexOptions.IgnoreCase)] private static partial Regex LinkToken();
    /// <summary>
    /// Stops only at whitespace or angle brackets, so trailing punctuation is left for TrimUrl to
    /// remove.
    /// </summary>
    [GeneratedRegex(@"(?:https?://|www\.)[^\s<>]+", RegexOptions.IgnoreCase)] private static partial Regex BareUrl();
}
