using Raltalix.Core.Models;

namespace Raltalix.Core.Stats;

/// <summary>A board's figures at one moment.</summary>
public class BoardStats
{
    public int Open { get; set; }
    public int Overdue { get; set; }
    public int DueSoon { get; set; }
    public int CompletedLast30 { get; set; }
    public int CreatedLast30 { get; set; }
    public int Notes { get; set; }
    public double? AverageDaysToComplete { get; set; }
    public List<WeekStat> Weeks { get; set; } = [];
    public List<StatBar> ByGroup { get; set; } = [];
    public List<StatBar> ByPerson { get; set; } = [];
    public List<StatBar> ByLabel { get; set; } = [];
    public List<FieldTotal> Totals { get; set; } = [];
}

/// <summary>Tasks created and completed in the week starting on Start (a Monday).</summary>
public record WeekStat(DateOnly Start, int Created, int Completed);

/// <summary>A number or money field summed over the open, done and note tasks.</summary>
public record FieldTotal(Guid Id, string Name, FieldType Type, string? Currency, decimal Open, decimal Done, decimal Notes);

public static partial class StatsCalculator
{
    /// <summary>A task counts as done while it carries a completion.</summary>
    private static bool IsDone(TaskItem task) => task.CompletedAt is not null;
}
