/*
 * Checks which rule actions AutomationRunner applies when a task moves into a column.
 * FakeAutomations serves the enabled rules that match board and trigger, and logs each repository
 * call as a string in order. One list therefore shows both the actions taken and the log entry
 * after each. FixedClock pins today for due-date arithmetic.
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Tests.Core;

public class AutomationRunnerTests
{
    /// <summary>
    /// Pinned so the SetDueInDays rule gives a known date: 2026-03-04 plus 3 days is 2026-03-07.
    /// </summary>
    private static readonly DateOnly Today = new(2026, 3, 4);
    private static readonly Guid Board = Guid.NewGuid(), Here = Guid.NewGuid(), Elsewhere = Guid.NewGuid(), Label = Guid.NewGuid(), Had = Guid.NewGuid();

    [Fact]
    public async Task RunAsync_TakesTheActionsOfRulesAnchoredOnTheTasksColumn()
    {
        BoardAutomation Rule(string name, AutomationAction action, Action<BoardAutomation> set)
        {
            // Enabled is left at its default. The fake filters on it and the expected calls
            // include these rules, so that default enables them.
            var rule = new BoardAutomation { BoardId = Board, Trigger = AutomationTrigger.MovedToColumn, Anchor = Here, Action = action, Description = name };
            set(rule);
            return rule;
        }
        var repository = new FakeAutomations(
            Rule("etiqueta", AutomationAction.AddLabel, r => r.TargetLabel = Label),
            Rule("outra coluna", AutomationAction.SetPriority, r => (r.Anchor, r.TargetPriority) = (Elsewhere, TaskPriority.High)),
            Rule("já tem", AutomationAction.AddLabel, r => r.TargetLabel = Had),
            Rule("mesma prioridade", AutomationAction.SetPriority, r => r.TargetPriority = TaskPriority.Medium),
            Rule("prazo", AutomationAction.SetDueInDays, r => r.Value = 3),
            Rule("já está", AutomationAction.MoveToColumn, r => r.TargetColumn = Here),
            Rule("mover", AutomationAction.MoveToColumn, r => r.TargetColumn = Elsewhere),
            Rule("criada", AutomationAction.Archive, r => r.Trigger = AutomationTrigger.TaskCreated));
        var runner = new AutomationRunner(repository, new FixedClock(Today));
        // The task already has label Had and sits in column Here, so rules that would change
        // nothing there are expected to be skipped.
        var task = new TaskItem { Id = Guid.NewGuid(), BoardId = Board, ColumnId = Here, LabelIds = [Had] };

        await runner.RunAsync(task, AutomationTrigger.MovedToColumn);
        // A task with an empty board id matches no rule, so this call must add nothing to Calls.
        await runner.RunAsync(new TaskItem { ColumnId = Here }, AutomationTrigger.MovedToColumn);

        // Of the eight rules, only these three act. The rule anchored on Elsewhere, the label
        // already present, the priority the task already has, the move to its own column and the
        // TaskCreated rule are all expected to produce no call. Each action is followed by its log
        // entry.
        Assert.Equal([$"label {Label}", "log etiqueta", "due 2026-03-07", "log prazo", $"move {Elsewhere}", "log mover"], repository.Calls);
    }

    private sealed class FixedClock(DateOnly today) : IClock
    {
        public DateOnly Today => today;
    }

    private sealed class FakeAutomations(params BoardAutomation[] rules) : IAutomationRepository
    {
        public List<string> Calls { get; } = [];

        private Task Record(string call) { Calls.Add(call); return Task.CompletedTask; }

        public Task<List<BoardAutomation>> GetEnabledAsync(Guid boardId, AutomationTrigger trigger) =>
            Task.FromResult(rules.Where(r => r.BoardId == boardId && r.Trigger == trigger && r.Enabled).ToList());
        /// <summary>
        /// Reports the move as done.
        /// </summary>
        public async Task<bool> MoveTaskAsync(Guid taskId, Guid columnId) { await Record($"move {columnId}"); return true; }
        public Task AddLabelAsync(Guid taskId, Guid labelId) => Record($"label {labelId}");
        public Task SetPriorityAsync(Guid taskId, TaskPriority priority) => Record($"priority {priority}");
        public Task AddPersonAsync(Guid taskId, Guid userId) => Record($"person {userId}");
        public Task SetDueAsync(Guid taskId, DateOnly dueDate) => Record($"due {dueDate:yyyy-MM-dd}");
        public Task ArchiveAsync(Guid taskId) => Record("archive");
        public Task LogAsync(Guid taskId, string description) => Record($"log {description}");

        // Not used by the runner.
        public Task<List<BoardAutomation>> GetByBoardAsync(Guid boardId) => throw new NotSupportedException();
        public Task AddAsync(BoardAutomation automation) => throw new NotSupportedException();
        public Task SetEnabledAsync(Guid automationId, bool enabled) => throw new NotSupportedException();
        public Task DeleteAsync(Guid automationId) => throw new NotSupportedException();
        public Task<BoardAutomation?> GetForRunAsync(Guid automationId) => throw new NotSupportedException();
        public Task<List<ScheduledAutomationRun>> GetDuePassedAsync(DateOnly today) => throw new NotSupportedException();
        public Task<List<ScheduledAutomationRun>> GetArchiveAfterDaysAsync(DateTime nowUtc) => throw new NotSupportedException();
        public Task<bool> TryMarkRunAsync(Guid automationId, Guid taskId) => throw new NotSupportedException();
    }
}
