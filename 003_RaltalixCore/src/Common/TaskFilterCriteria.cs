/*
 * What the search box and the chosen filters ask of a task: the normalized search terms, and per
 * kind of filter the chosen values (labels, people, priorities, field values, columns, due
 * buckets, done or open, assignees). An empty set puts no condition; each field's set is one
 * condition. Today is the day the due buckets count from.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Services;

namespace Raltalix.Core.Common;

public sealed record TaskFilterCriteria(
    IReadOnlyList<string> Terms,
    IReadOnlySet<Guid> LabelIds,
    IReadOnlySet<Guid> PeopleIds,
    IReadOnlySet<TaskPriority?> Priorities,
    IReadOnlyList<IReadOnlySet<(Guid FieldId, string Value)>> Fields,
    IReadOnlySet<Guid>? ColumnIds,
    IReadOnlySet<DueFilter> Due,
    IReadOnlySet<bool> Status,
    IReadOnlySet<Guid?> Assignees,
    DateOnly Today)
{
    /// <summary>No terms and no filter: every task passes.</summary>
    public static TaskFilterCriteria None { get; } = new(
        [], new HashSet<Guid>(), new HashSet<Guid>(), new HashSet<TaskPriority?>(), [],
        null, new HashSet<DueFilter>(), new HashSet<bool>(), new HashSet<Guid?>(), default);
}
