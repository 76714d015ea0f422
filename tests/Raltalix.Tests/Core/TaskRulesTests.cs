/*
 * Checks the parsing and date rules around tasks. It covers QuickTaskParser pulling a due date,
 * priority and labels out of a typed title, Snooze targets, MyDay inclusion and bucketing by due
 * date, and the normalization TaskSearch applies before matching.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Tests.Core;

public class TaskRulesTests
{
    // A Wednesday.
    private static readonly DateOnly Today = new(2026, 3, 4);

    [Fact]
    public void QuickTaskParser_PullsDatePriorityAndLabelOutOfTheTitle()
    {
        var label = new Label { Id = Guid.NewGuid(), Name = "Contas a pagar" };

        // The tomorrow word and "!alta" are removed and applied, and "#Contas_a_pagar" matches the
        // label whose name has spaces, with its trailing comma dropped. The unknown tag "#outra"
        // and the unknown priority "!x" stay in the title.
        var task = QuickTaskParser.Parse("Pagar luz amanhã !alta #Contas_a_pagar, #outra !x", Today, [label]);

        Assert.Equal("Pagar luz #outra !x", task.Title);
        Assert.Equal(Today.AddDays(1), task.DueDate);
        Assert.Equal(TaskPriority.High, task.Priority);
        Assert.Equal([label.Id], task.LabelIds);
    }

    /// <summary>
    /// A weekday word means the next such day after Today, so a Wednesday word on a Wednesday gives
    /// a week later. A weekday opening the title without a preposition is not read as a date. A
    /// day/month already past rolls to next year, and "14-8" counts only after "até". An impossible
    /// date stays in the title. Only the first date word is taken, and text that would leave an
    /// empty title is kept whole.
    /// </summary>
    [Theory]
    [InlineData("Reunião depois de amanhã", "Reunião", "2026-03-06")]
    [InlineData("Audiência na segunda-feira", "Audiência", "2026-03-09")]
    [InlineData("Entregar na sexta", "Entregar", "2026-03-06")]
    [InlineData("Sexta participar do leilão", "Sexta participar do leilão", null)]
    [InlineData("Call wednesday", "Call", "2026-03-11")]
    [InlineData("Relatório 01/10", "Relatório", "2026-10-01")]
    [InlineData("Relatório 01/02", "Relatório", "2027-02-01")]
    [InlineData("Prova 14-8", "Prova 14-8", null)]
    [InlineData("Prova até 14-8", "Prova", "2026-08-14")]
    [InlineData("Prova 30/02/2026", "Prova 30/02/2026", null)]
    [InlineData("Ligar hoje e amanhã", "Ligar e amanhã", "2026-03-04")]
    [InlineData("amanhã !alta", "amanhã !alta", null)]
    public void QuickTaskParser_ReadsRelativeAndNumericDates(string text, string title, string? due)
    {
        var task = QuickTaskParser.Parse(text, Today);

        Assert.Equal(title, task.Title);
        Assert.Equal(due is null ? null : DateOnly.Parse(due), task.DueDate);
    }

    [Theory]
    [InlineData(SnoozeOption.Tomorrow, "2026-03-04", "2026-03-05")]
    [InlineData(SnoozeOption.NextMonday, "2026-03-07", "2026-03-09")]
    [InlineData(SnoozeOption.NextMonday, "2026-03-08", "2026-03-09")]
    [InlineData(SnoozeOption.NextMonday, "2026-03-09", "2026-03-16")]
    public void Snooze_GivesTomorrowOrTheNextMonday(SnoozeOption option, string today, string expected) =>
        Assert.Equal(DateOnly.Parse(expected), Snooze.Date(option, DateOnly.Parse(today)));

    /// <summary>
    /// The viewer must own the task or be assigned it, and an assignment to someone else excludes
    /// it even for the owner. The task must also be open and due no later than seven days ahead; an
    /// overdue date counts.
    /// </summary>
    [Theory]
    [InlineData(true, "me", 0, false, true)]
    [InlineData(false, "me", -3, false, true)]
    [InlineData(true, null, 7, false, true)]
    [InlineData(true, null, 8, false, false)]
    [InlineData(true, null, null, false, false)]
    [InlineData(true, null, 0, true, false)]
    [InlineData(true, "other", 0, false, false)]
    [InlineData(false, null, 0, false, false)]
    public void MyDay_IncludesOnlyOpenDatedTasksOfTheViewer(bool owner, string? assignee, int? dueIn, bool done, bool expected)
    {
        var me = Guid.NewGuid();
        var task = new TaskItem
        {
            OwnerUserId = owner ? me : Guid.NewGuid(),
            AssignedToUserId = assignee switch { "me" => me, null => null, _ => Guid.NewGuid() },
            DueDate = dueIn is { } d ? Today.AddDays(d) : null,
            CompletedAt = done ? DateTime.UtcNow : null,
        };

        Assert.Equal(expected, MyDay.Includes(task, me, Today));
    }

    /// <summary>
    /// Offsets −1, 0, 1 and 2 map to Overdue, Today, Tomorrow and NextDays.
    /// </summary>
    [Theory]
    [InlineData(-1, MyDayBucket.Overdue)]
    [InlineData(0, MyDayBucket.Today)]
    [InlineData(1, MyDayBucket.Tomorrow)]
    [InlineData(2, MyDayBucket.NextDays)]
    public void MyDay_BucketsByDueDate(int dueIn, MyDayBucket expected) =>
        Assert.Equal(expected, MyDay.Bucket(Today.AddDays(dueIn), Today));

    /// <summary>
    /// Normalize lowercases, strips accents, trims, and collapses runs of spaces and tabs into one
    /// space. Terms keeps each normalized word once, in first-seen order, and yields nothing for
    /// blank input.
    /// </summary>
    [Fact]
    public void TaskSearch_NormalizesAndSplitsDistinctTerms()
    {
        Assert.Equal("reuniao as 10h", TaskSearch.Normalize("  Reunião\tÀS   10h "));
        Assert.Equal(["reuniao", "cliente"], TaskSearch.Terms("Reunião reuniao  CLIENTE"));
        Assert.Empty(TaskSearch.Terms("   "));
    }
}
