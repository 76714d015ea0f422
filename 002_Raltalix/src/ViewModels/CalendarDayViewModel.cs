/*
 * Describes one calendar day cell from values fixed at construction: the date, the month and today
 * flags, and the day's task list. Every other member is derived from these and never changes. Only
 * IsSelected raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>
/// One cell of the calendar grid. At most three tasks show per day; the rest
/// collapse into a "+N".
/// </summary>
public partial class CalendarDayViewModel(
    DateOnly date,
    bool isCurrentMonth,
    bool isToday,
    IReadOnlyList<TaskCardViewModel> tasks) : ObservableObject
{
    public const int VisibleTasks = 3;

    [ObservableProperty] private bool _isSelected;

    public DateOnly Date { get; } = date;
    public string DayNumber => Date.Day.ToString(CultureInfo.InvariantCulture);
    public bool IsCurrentMonth { get; } = isCurrentMonth;
    public bool IsToday { get; } = isToday;
    public bool IsWeekend => Date.DayOfWeek is System.DayOfWeek.Saturday or System.DayOfWeek.Sunday;
    public IReadOnlyList<TaskCardViewModel> Tasks { get; } = tasks;
    /// <summary>
    /// Copies the first three tasks in the order given, once, at construction.
    /// </summary>
    public IReadOnlyList<TaskCardViewModel> Visible { get; } = [.. tasks.Take(VisibleTasks)];

    public bool HasTasks => Tasks.Count > 0;
    public bool HasMore => Tasks.Count > VisibleTasks;
    /// <summary>
    /// Only meaningful when HasMore is true. For example, 5 tasks give "+2", but 2 tasks would give
    /// "+-1".
    /// </summary>
    public string MoreText => $"+{Tasks.Count - VisibleTasks}";
    public string CountText => Tasks.Count.ToString(CultureInfo.InvariantCulture);
    public bool HasOverdue => Tasks.Any(t => t.IsOverdue);
    /// <summary>
    /// Uses the singular text only for exactly one task; zero and larger counts go through the
    /// "{0}" plural form.
    /// </summary>
    public string AccessibleName => L.ShortDate(Date) + ", "
        + (Tasks.Count == 1 ? L.T("1 tarefa") : L.T("{0} tarefas", Tasks.Count));
}
