/*
 * Checks StatsCalculator.Compute on a fixed sample of tasks and columns dated relative to one
 * Wednesday. It covers the headline counts, the per-column, per-person and per-label bars, numeric
 * field totals and the weekly series, and then the variant grouped by board.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Tests.Core;

public class StatsCalculatorTests
{
    // A Wednesday; its week starts Monday 2026-03-02.
    private static readonly DateOnly Today = new(2026, 3, 4);
    private static readonly DateTime Midnight = Today.ToDateTime(TimeOnly.MinValue);

    private static readonly BoardColumn Todo = new() { Id = Guid.NewGuid(), Name = "A fazer", Color = "#111111" };
    private static readonly BoardColumn Done = new() { Id = Guid.NewGuid(), Name = "Feito", Kind = ColumnKind.Done };
    private static readonly BoardColumn Notes = new() { Id = Guid.NewGuid(), Name = "Notas", Kind = ColumnKind.Notes };
    private static readonly BoardColumn Old = new() { Id = Guid.NewGuid(), Name = "Antiga", ArchivedAt = Midnight };
    private static readonly Label Casa = new() { Id = Guid.NewGuid(), Name = "Casa", Color = "#00ff00" };
    private static readonly BoardField Hours = new() { Id = Guid.NewGuid(), Name = "Horas", Type = FieldType.Number };
    private static readonly Guid Board = Guid.NewGuid();

    /// <summary>
    /// Builds a task created createdDaysAgo days before Midnight, due dueIn days from Today when
    /// given, with the hours text stored under the Hours field.
    /// </summary>
    private static TaskItem Item(BoardColumn column, int createdDaysAgo, string hours, int? dueIn = null) => new()
    {
        ColumnId = column.Id, CreatedAt = Midnight.AddDays(-createdDaysAgo),
        DueDate = dueIn is { } d ? Today.AddDays(d) : null, FieldValues = { [Hours.Id] = hours },
    };

    /// <summary>
    /// Five tasks: one overdue carrying a board, a label and two people; one due in three days but
    /// created 40 days ago; one completed; one in the notes column; and one deleted.
    /// </summary>
    private static List<TaskItem> Sample()
    {
        var overdue = Item(Todo, 10, "2", dueIn: -1);
        overdue.BoardId = Board;
        overdue.LabelIds = [Casa.Id];
        overdue.People = [new(Guid.NewGuid(), "Ana", false), new(Guid.NewGuid(), "Bia", true)];
        var dueSoon = Item(Todo, 40, "1.5", dueIn: 3);
        var completed = Item(Done, 5, "4");
        completed.CompletedAt = Midnight.AddDays(-2);
        var deleted = Item(Todo, 1, "9", dueIn: -2);
        deleted.DeletedAt = Midnight;
        return [overdue, dueSoon, completed, Item(Notes, 3, "7"), deleted];
    }

    [Fact]
    public void Compute_CountsTasksByEventAndColumn()
    {
        var s = StatsCalculator.Compute(Sample(), [Todo, Done, Notes, Old], [Casa], null!, [Hours], Today);

        // Open is 2 because the completed, note and deleted tasks drop out. CreatedLast30 is 3
        // because the 40-day-old and deleted tasks are left out. The one completion took 5 − 2 = 3
        // days.
        Assert.Equal((2, 1, 1, 1, 3, 1, 3.0), (s.Open, s.Overdue, s.DueSoon, s.CompletedLast30, s.CreatedLast30, s.Notes, s.AverageDaysToComplete));
        Assert.Equal([new("A fazer", "#111111", 3, 1), new("Feito", null!, 1, 0), new StatBar("Notas", null!, 1, 0)], s.ByGroup);
        // Only the overdue task's first person shows up, the one whose flag is false.
        Assert.Equal(new StatBar("Ana", null!, 1, 1), Assert.Single(s.ByPerson));
        Assert.Equal(new StatBar("Casa", "#00ff00", 1, 1), Assert.Single(s.ByLabel));
        // The three amounts match the open tasks' 2 + 1.5 = 3.5, the completed task's 4 and the
        // note task's 7. The deleted task's 9 appears nowhere.
        Assert.Equal(new FieldTotal(Hours.Id, "Horas", FieldType.Number, null, 3.5m, 4m, 7m), Assert.Single(s.Totals));
        // There are eight weekly entries, the last one starting on the Monday of Today's week.
        Assert.Equal(8, s.Weeks.Count);
        Assert.Equal(new WeekStat(new DateOnly(2026, 3, 2), 1, 1), s.Weeks[^1]);
    }

    [Fact]
    public void Compute_WithBoardNames_GroupsOpenTasksByBoard()
    {
        // With a board-name map, open tasks group by board. The overdue task goes under its
        // board's name, and the board-less due-soon task goes under personalBoardName.
        var s = StatsCalculator.Compute(Sample(), [Todo, Done, Notes], [Casa], new Dictionary<Guid, string> { [Board] = "Obra" },
            [Hours], Today, personalBoardName: "Pessoal", includeArchived: false);

        Assert.Equal([new("Obra", null!, 1, 1), new StatBar("Pessoal", null!, 1, 0)], s.ByGroup);
        // No field totals are expected for this call.
        Assert.Empty(s.Totals);
    }
}
