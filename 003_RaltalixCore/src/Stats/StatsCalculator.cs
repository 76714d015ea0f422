/*
 * Computes a BoardStats snapshot from task lists on each call. It sorts tasks into notes, diagram
 * tasks, active tasks, open tasks and completed tasks, then fills in the headline counts, a
 * cycle-time average, an eight-week trend and the top-ten breakdowns. A non-null boardNames groups
 * open tasks by board. Otherwise the tasks are grouped by column and numeric field totals are
 * added.
 */
using System.Globalization;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Stats;

/// <summary>
/// Stats derived from real data (no persisted counters).
/// Time is attributed by EVENT, never by the current column: a card that was
/// completed and later un-completed still counted as finished that week.
/// Columns are attributed through each board's Kanban, so they're per-board; totals
/// across boards are board-crossing by definition and therefore not grouped.
/// </summary>
public static partial class StatsCalculator
{
    /// <summary>
    /// Weeks is the number of trend buckets. TopItems caps the person and label breakdowns.
    /// </summary>
    private const int Weeks = 8, TopItems = 10;

    /// <param name="personalBoardName">
    /// Display name of the personal board; when null the localized default is used.
    /// </param>
    public static BoardStats Compute(
        IReadOnlyCollection<TaskItem> all,
        IReadOnlyCollection<BoardColumn> boardColumns,
        IEnumerable<Label> labels,
        IReadOnlyDictionary<Guid, string> boardNames,
        IEnumerable<BoardField> fields,
        DateOnly today,
        string? personalBoardName = null,
        bool includeArchived = true)
    {
        // With archived excluded, deleted tasks disappear from every count, so counted becomes the
        // same set as active.
        if (!includeArchived)
            all = all.Where(t => t.DeletedAt is null).ToList();
        var columnById = boardColumns.ToDictionary(c => c.Id);
        var labelNames = labels.ToDictionary(l => l.Id);
        // A task whose column is missing from boardColumns is treated as a diagram task, not a
        // note.
        bool Notes(TaskItem t) => columnById.TryGetValue(t.ColumnId, out var c) && c.IsNotes;
        bool Overdue(TaskItem t) => t.DueDate is { } d && d < today;

        var notes = all.Where(t => Notes(t) && t.DeletedAt is null).ToList();
        var diagram = all.Where(t => !Notes(t)).ToList();
        var active = diagram.Where(t => t.DeletedAt is null).ToList();
        var open = active.Where(t => !IsDone(t)).ToList();
        // Completion is read from CompletedAt alone, so deleted tasks and tasks not currently done
        // still count here.
        var completed = diagram.Where(t => t.CompletedAt is not null).ToList();
        var counted = includeArchived ? diagram : active;
        var todayStart = today.ToDateTime(TimeOnly.MinValue);

        var s = new BoardStats
        {
            Open = open.Count,
            Overdue = open.Count(Overdue),
            DueSoon = open.Count(t => t.DueDate is { } d && d >= today && d <= today.AddDays(7)),
            CompletedLast30 = completed.Count(t => t.CompletedAt >= todayStart.AddDays(-30)),
            CreatedLast30 = diagram.Count(t => t.CreatedAt >= todayStart.AddDays(-30)),
            Notes = notes.Count
        };

        // The average covers only the last 90 days. Negative spans are clamped to zero. For
        // example, a task created Monday at 00:00 and completed Wednesday at 12:00 adds 2.5.
        var doneCycles = completed.Where(t => t.CompletedAt >= todayStart.AddDays(-90)).ToList();
        if (doneCycles.Count > 0)
            s.AverageDaysToComplete = Math.Round(
                doneCycles.Average(t => Math.Max(0, (t.CompletedAt!.Value - t.CreatedAt).TotalDays)), 1);

        // Maps any day back to its Monday: Sunday (0) gives (0+6)%7=6 days back, and Monday (1)
        // gives 0.
        var thisMonday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        // Iterates from the oldest week down to the current one, so Weeks ends up in chronological
        // order.
        for (var w = Weeks - 1; w >= 0; w--)
        {
            var monday = thisMonday.AddDays(-7 * w);
            var from = monday.ToDateTime(TimeOnly.MinValue);
            var to = from.AddDays(7);
            s.Weeks.Add(new WeekStat(monday,
                diagram.Count(t => t.CreatedAt >= from && t.CreatedAt < to),
                completed.Count(t => t.CompletedAt >= from && t.CompletedAt < to)));
        }

        // Grouping by the denormalized OrganizationId would collapse boards from
        // different spaces that share an org and mix their columns.
        if (boardNames is not null)
            s.ByGroup = open
                .GroupBy(t => t.BoardId)
                .Select(g =>
                {
                    var id = g.Key;
                    // A null board id means the personal board. An id missing from boardNames
                    // falls back to the localized generic board label.
                    var name = id is { } b ? boardNames.GetValueOrDefault(b, L.T("Quadro")) : personalBoardName ?? L.T("Meu Quadro");
                    return new StatBar(name, null, g.Count(), g.Count(Overdue));
                })
                .OrderByDescending(b => b.Value)
                .ToList();
        else
            s.ByGroup = boardColumns.Where(c => c.ArchivedAt is null
                    || includeArchived && counted.Any(t => t.ColumnId == c.Id))
                .OrderBy(c => c.IsNotes)
                .Select(c => c.IsNotes
                    ? new StatBar(c.Name, c.Color,
                        notes.Count(t => t.ColumnId == c.Id), 0)
                    : new StatBar(c.Name, c.Color,
                        counted.Count(t => t.ColumnId == c.Id),
                        active.Count(t => t.ColumnId == c.Id && !IsDone(t) && Overdue(t))))
                .ToList();

        // People attached through the board are skipped. Entries are grouped by UserId, and the
        // name is taken from the first entry.
        s.ByPerson = open.SelectMany(t => t.People.Where(p => !p.ViaBoard).Select(p => (P: p, T: t)))
            .GroupBy(x => x.P.UserId).Select(g => new StatBar(g.First().P.Name, null, g.Count(), g.Count(x => Overdue(x.T))))
            .OrderByDescending(b => b.Value).Take(TopItems).ToList();

        // Label ids not found in labels are ignored. Labels whose names differ only by case under
        // the current culture merge into one bar, which takes the first label's color.
        s.ByLabel = open.SelectMany(t => t.LabelIds.Where(labelNames.ContainsKey)
                .Select(id => (L: labelNames[id], T: t)))
            .GroupBy(x => x.L.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => new StatBar(g.Key, g.First().L.Color, g.Count(), g.Count(x => Overdue(x.T))))
            .OrderByDescending(b => b.Value).Take(TopItems).ToList();

        // Totals are computed only in column mode. Each field gets three sums: open tasks, done
        // tasks among counted, and notes.
        if (boardNames is null)
            s.Totals = [.. fields.Where(f => f.Type is FieldType.Number or FieldType.Money)
                .Select(f => new FieldTotal(f.Id, f.Name, f.Type, f.Currency,
                    SumField(open, f.Id), SumField(counted.Where(IsDone), f.Id), SumField(notes, f.Id)))];
        return s;
    }

    /// <summary>
    /// Values are parsed with invariant culture, so "1,234.50" becomes 1234.50. A missing or
    /// unparsable value adds 0.
    /// </summary>
    internal static decimal SumField(IEnumerable<TaskItem> list, Guid fieldId) => list.Sum(t =>
        t.FieldValues.TryGetValue(fieldId, out var v)
        && decimal.TryParse(v, NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : 0);
}
