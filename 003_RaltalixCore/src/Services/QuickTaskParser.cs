/*
 * Turns one typed line into a QuickTask in a single pass over its whitespace-separated words,
 * marking each as kept or consumed. A '!' word may set the priority, a '#' word may resolve to a
 * supplied label, and otherwise the word, possibly with the next ones, is tried as a due date
 * relative to today. Only kept words form the title.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

/// <summary>
/// Structured task capture ("Audiencia 01/10 segunda-feira"): sentence
/// analysis that strips dates, priority markers and label handles out of the
/// typed line, so the task gets a clean title plus real structure instead of
/// the token soup tasks carried before. The card-app pattern — type a
/// sentence, its data lands in the right fields — applied where a year of
/// real tasks showed the labels, reminders and searches were all fighting
/// title text. Every field is optional and defaultable: extend this as new
/// patterns show up in what people actually type.
/// </summary>
public static partial class QuickTaskParser
{
  /// <summary>
  /// Looked up with the normalized text after '!', so '!alta', '!urgent' and '!1' all give High; an
  /// unknown marker like '!x' stays in the title.
  /// </summary>
  private static readonly Dictionary<string, TaskPriority> Priorities = new()
  {
    ["alta"] = TaskPriority.High, ["high"] = TaskPriority.High, ["urgente"] = TaskPriority.High, ["urgent"] = TaskPriority.High, ["1"] = TaskPriority.High,
    ["media"] = TaskPriority.Medium, ["medium"] = TaskPriority.Medium, ["med"] = TaskPriority.Medium, ["2"] = TaskPriority.Medium,
    ["baixa"] = TaskPriority.Low, ["low"] = TaskPriority.Low, ["baja"] = TaskPriority.Low, ["3"] = TaskPriority.Low,
  };

  // Phrases are listed longest-first inside each group so the first match wins
  // ("segunda-feira" before "segunda", "day after tomorrow" before "tomorrow").
  private static readonly (string Phrase, int Offset)[] RelativeDays =
  [
    ("depois de amanha", 2),
    ("pasado manana", 2),
    ("day after tomorrow", 2),
    ("amanha", 1),
    ("manana", 1),
    ("tomorrow", 1),
    ("hoje", 0),
    ("hoy", 0),
    ("today", 0),
  ];

  // Words that are also ordinary Portuguese verbs when bare ("Sexta participar
  // do leilao") are only dates right after a connector ("na sexta").
  private static readonly HashSet<string> AmbiguousWeekdays = new(["segunda", "terca", "quarta", "quinta", "sexta", "sabado", "domingo"]);

  /// <summary>
  /// Scanned in order and the first match wins; the bare Portuguese names are skipped unless a
  /// connector precedes them.
  /// </summary>
  private static readonly (string Phrase, DayOfWeek Day)[] Weekdays =
  [
    ("segunda-feira", DayOfWeek.Monday),
    ("terca-feira", DayOfWeek.Tuesday),
    ("quarta-feira", DayOfWeek.Wednesday),
    ("quinta-feira", DayOfWeek.Thursday),
    ("sexta-feira", DayOfWeek.Friday),
    ("segunda", DayOfWeek.Monday),
    ("terca", DayOfWeek.Tuesday),
    ("quarta", DayOfWeek.Wednesday),
    ("quinta", DayOfWeek.Thursday),
    ("sexta", DayOfWeek.Friday),
    ("sabado", DayOfWeek.Saturday),
    ("domingo", DayOfWeek.Sunday),
    ("monday", DayOfWeek.Monday),
    ("tuesday", DayOfWeek.Tuesday),
    ("wednesday", DayOfWeek.Wednesday),
    ("thursday", DayOfWeek.Thursday),
    ("friday", DayOfWeek.Friday),
    ("saturday", DayOfWeek.Saturday),
    ("sunday", DayOfWeek.Sunday),
    ("lunes", DayOfWeek.Monday),
    ("martes", DayOfWeek.Tuesday),
    ("miercoles", DayOfWeek.Wednesday),
    ("jueves", DayOfWeek.Thursday),
    ("viernes", DayOfWeek.Friday),
  ];

  // Words that link a date to the rest of the sentence; "na segunda" only
  // counts as a date once the connector is there.
  private static readonly HashSet<string> Connectors = new(["na", "no", "em", "ate", "para", "pra", "dia", "on", "by", "el", "la", "due"]);

  /// <summary>Analyzes the typed line against the scope's labels and today's date.</summary>
  public static QuickTask Parse(string text, DateOnly today, IReadOnlyCollection<Label>? labels = null)
  {
    var words = Tokenize(text);
    DateOnly? dueDate = null;
    TaskPriority? priority = null;
    var labelIds = new List<Guid>();
    // keep[i] says whether word i stays in the title; the steps below clear it.
    var keep = new bool[words.Count];
    Array.Fill(keep, true);

    for (int i = 0; i < words.Count; i++)
    {
      var word = words[i];

      // A later marker overwrites an earlier one, so the last wins, yet every recognized marker
      // leaves the title.
      if (word.Length > 1 && word[0] == '!' && Priorities.TryGetValue(TaskSearch.Normalize(word[1..]), out var level))
      {
        priority = level;
        keep[i] = false;
        continue;
      }
      if (word.Length > 1 && word[0] == '#')
      {
        // An unmatched '#word' stays kept and still goes on to the date check.
        var label = FindLabel(word[1..], labels);
        if (label is not null)
        {
          // A label typed twice is removed both times but listed once.
          if (!labelIds.Contains(label.Id)) labelIds.Add(label.Id);
          keep[i] = false;
          continue;
        }
      }
      // The previous word counts as a connector only while still kept, so a word already consumed
      // as label, priority or date cannot link a date.
      bool afterConnector = i > 0 && keep[i - 1] && Connectors.Contains(TaskSearch.Normalize(words[i - 1]));
      // Only the first date is taken; later date words stay in the title.
      if (dueDate is null && MatchDate(words, i, today, afterConnector) is { } date)
      {
        dueDate = date.Date;
        // Example: 'Audiencia na segunda-feira' reaches i=2 with afterConnector true, matches
        // length 1, clears words 2 and 1, and the title is 'Audiencia'.
        for (int k = 0; k < date.Length; k++) keep[i + k] = false;
        if (afterConnector) keep[i - 1] = false;
        i += date.Length - 1;
      }
    }

    // Rejoining with single spaces collapses the original spacing. When nothing is kept the parsed
    // fields are dropped too: 'amanha !alta' returns that text with no date or priority.
    var title = string.Join(' ', words.Where((_, i) => keep[i])).Trim();
    // Never produce an empty title, and never invent one: if everything in the
    // line was structure, the title falls back to what was typed.
    return title.Length == 0
        ? new QuickTask(text.Trim(), null, null, [])
        : new QuickTask(title, dueDate, priority, labelIds);
  }

  /// <summary>NBSP/newline-normalizing split.</summary>
  private static List<string> Tokenize(string text) =>
      text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).ToList();

  /// <summary>Resolves "#adiar" to a label; accent/case-insensitive.</summary>
  private static Label? FindLabel(string name, IReadOnlyCollection<Label>? labels)
  {
    if (labels is null || labels.Count == 0) return null;
    // Trailing punctuation is dropped, so '#adiar,' still finds 'adiar'.
    var key = LabelKey(name.TrimEnd('.', ',', ';'));
    return labels.FirstOrDefault(l => LabelKey(l.Name) == key);
  }

  /// <summary>
  /// Spaces, underscores and hyphens are removed after normalizing, so 'contas pagar' and
  /// '#contas_pagar' reduce to the same key.
  /// </summary>
  internal static string LabelKey(string value) =>
      TaskSearch.Normalize(value).Replace(" ", "").Replace("_", "").Replace("-", "");

  /// <summary>
  /// Matches a date starting at the word: numeric (01/10/2026, 14-8), an
  /// explicit relative day or a weekday; bare Portuguese weekdays need the
  /// connector that makes them read as dates.
  /// </summary>
  private static (DateOnly Date, int Length)? MatchDate(List<string> words, int start, DateOnly today, bool afterConnector)
  {
    // Numeric dates use day/month order: this is a Portuguese-speaking tool.
    var numeric = NumericDate().Match(words[start].TrimEnd('.', ',', ';'));
    // A bare date with a one-digit month needs a connector: '14-8' alone stays text while 'ate
    // 14-8' becomes 14 August; '01/10' or any date with a year stands alone.
    if (numeric.Success && (afterConnector || numeric.Groups[3].Success || numeric.Groups[2].Value.Length == 2))
    {
      int day = int.Parse(numeric.Groups[1].Value, CultureInfo.InvariantCulture);
      int month = int.Parse(numeric.Groups[2].Value, CultureInfo.InvariantCulture);
      int year = numeric.Groups[3].Success ? int.Parse(numeric.Groups[3].Value, CultureInfo.InvariantCulture) : today.Year;
      if (year < 100) year += 2000;
      if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month)) return null;
      var date = new DateOnly(year, month, day);
      // A bare 01/10 means the next October 1, never a past one that needs
      // another correction a minute later.
      if (!numeric.Groups[3].Success && date < today) date = date.AddYears(1);
      return (date, 1);
    }

    foreach (var (phrase, offset) in RelativeDays)
    {
      if (Matches(words, start, phrase) is { } length)
        return (today.AddDays(offset), length);
    }
    foreach (var (phrase, day) in Weekdays)
    {
      if (!afterConnector && AmbiguousWeekdays.Contains(phrase)) continue;
      if (Matches(words, start, phrase) is { } length)
      {
        // Today Wednesday (3), friday (5): (5 - 3 + 7) % 7 = 2 days ahead; the same weekday gives
        // 0, pushed to 7.
        int daysAhead = ((int)day - (int)today.DayOfWeek + 7) % 7;
        return (today.AddDays(daysAhead == 0 ? 7 : daysAhead), length);
      }
    }
    return null;
  }

  private static int? Matches(List<string> words, int start, string phrase)
  {
    // Each phrase word must equal the normalized word at the same position after trailing
    // punctuation is trimmed; returns the words matched, or null if the line runs out.
    var parts = phrase.Split(' ');
    if (start + parts.Length > words.Count) return null;
    for (int k = 0; k < parts.Length; k++)
      if (TaskSearch.Normalize(words[start + k].TrimEnd('.', ',', ';', '!', '?')) != parts[k]) return null;
    return parts.Length;
  }

  /// <summary>
  /// One whole token: day and month of one or two digits joined by '/', '.' or '-', then an
  /// optional two- or four-digit year.
  /// </summary>
  [GeneratedRegex(@"^(\d{1,2})[/.\-](\d{1,2})(?:[/.\-](\d{2}|\d{4}))?$")]
  private static partial Regex NumericDate();
}
