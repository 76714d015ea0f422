/*
 * Turns a finished BoardStats result into the strings and observable collections the metrics
 * overlay binds to. Show is the only entry point: it overwrites every scalar text, rebuilds the
 * week, group, person, label and total collections by clearing and refilling them, and sets
 * IsLoaded last. Bar sizes are scaled against the largest value in each set, so they compare items
 * within one result only. Flipping IncludeArchived computes nothing here; it raises
 * IncludeArchivedChanged so the owner can compute new stats and call Show again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Core.Stats;

using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

/// <summary>
/// The per-board metrics, shown as an overlay in the board screen. 
/// Computation happens in Raltalix.Core.Stats; we only project the result 
/// to bindables and to the drawn series.
/// </summary>
public partial class DashboardViewModel : ObservableObject
{
    /// <summary>The height of the plot area in pixels, so that the bars are proportional to the most days.</summary>
    public const double ChartHeight = 120;

    [ObservableProperty]
    private bool _isLoaded;

    [ObservableProperty]
    private bool _hasNotes;

    [ObservableProperty]
    private string _filterText;

    [ObservableProperty]
    private bool _hasOverdue;

    [ObservableProperty]
    private bool _hasTotals;

    [ObservableProperty]
    private bool _hasPeople;

    [ObservableProperty]
    private bool _hasLabels;

    /// <summary>
    /// The toggle in the header changed. Who triggered it recomputes, and passes 
    /// — always — through that one calculation.
    /// </summary>
    public event Action IncludeArchivedChanged;

    /// <summary>Project a computation into the screen objects.</summary>
    /// <param name="allBoards">Only in the global dashboard, which shows per board what otherwise are columns.</param>
    /// <param name="filteredCount">The visible total with the screen filters applied. Null when there are no filters, and then we say nothing.</param>
    public void Show(BoardStats result, bool allBoards, int? filteredCount, bool hasNotesColumns = false)
    {
        // Counts are written with the invariant culture, so the text does not depend on the
        // current thread's culture.
        Notes = result.Notes.ToString(CultureInfo.InvariantCulture);
        HasNotes = result.Notes > 0;
        // A null count leaves FilterText null; exactly one visible task takes the singular
        // message, and any other number, zero included, the plural.
        FilterText = filteredCount is { } visible
            ? (visible == 1 ? T("Contando 1 tarefa (com a busca e os filtros).") : T("Contando {0} tarefas (com a busca e os filtros).", visible))
            : null;

        Open = result.Open.ToString(CultureInfo.InvariantCulture);
        Overdue = result.Overdue.ToString(CultureInfo.InvariantCulture);
        HasOverdue = result.Overdue > 0;
        DueSoon = result.DueSoon.ToString(CultureInfo.InvariantCulture);
        Completed = result.CompletedLast30.ToString(CultureInfo.InvariantCulture);
        Created = result.CreatedLast30.ToString(CultureInfo.InvariantCulture);
        // A null average shows a dash, under one day reads as less than a day, otherwise at most
        // one decimal: 2.46 days gives 2.5, 3.0 gives 3.
        AverageDays = result.AverageDaysToComplete is { } days
            ? (days < 1 ? T("menos de 1 dia") : T("{0:0.#} dias", days))
            : "—";

        // In the all-boards view the group bars stand for boards rather than columns.
        GroupTitle = allBoards ? T("Abertas por quadro") : T("Por coluna");

        // The more there are in any week the taller the bar, the same scale for both: the comparison is the whole thing.
        var weekMax = Math.Max(1, result.Weeks.Max(w => Math.Max(w.Created, w.Completed)));
        Fill(Weeks, result.Weeks.Select(w => new DashboardWeek(
            L.ShortDate(w.Start),
            // At least two pixels: created and completed usually differ, and seeing the unevenness is also the point.
            Math.Max(2, ChartHeight * w.Created / weekMax),
            Math.Max(2, ChartHeight * w.Completed / weekMax),
            T("Semana de {0}: {1} criadas, {2} concluídas", L.ShortDate(w.Start), w.Created, w.Completed))));

        // Groups, people and labels each scale to their own largest value, not to a shared one.
        Fill(Groups, Bars(result.ByGroup));
        Fill(People, Bars(result.ByPerson));
        Fill(Labels, Bars(result.ByLabel));
        // The flags are read after filling, so they reflect the new contents.
        HasPeople = People.Count > 0;
        HasLabels = Labels.Count > 0;

        // Each field type formats how it is written: R$ 1.234,50 in Portuguese, $ 1,234.50 in English
        Fill(Totals, result.Totals.Select(t =>
        {
            // A throwaway BoardField carries only the type and currency, so FieldValues.Display
            // formats each sum as a value of that field would be shown.
            var field = new BoardField { Type = t.Type, Currency = t.Currency };
            string Write(decimal value) => FieldValues.Display(field, value.ToString(CultureInfo.InvariantCulture));
            // The notes total stays null unless the board has notes columns.
            return new DashboardTotal(t.Name, Write(t.Open), Write(t.Done),
                hasNotesColumns ? Write(t.Notes) : null);
        }));
        HasTotals = Totals.Count > 0;
        // Set last, after every collection has been refilled.
        IsLoaded = true;
    }

    /// <summary>The bars as the chart receives them: width proportional to the most tasks, tooltip included.</summary>
    private static IEnumerable<DashboardBar> Bars(List<StatBar> bars)
    {
        // An empty list and an all-zero list both divide by 1. With values 4 and 10 the fractions
        // are 0.4 and 1.0.
        var max = Math.Max(1, bars.Count == 0 ? 1 : bars.Max(b => b.Value));
        // The overdue text is empty when nothing in the bar is overdue.
        return bars.Select(b => new DashboardBar(
            b.Name, b.Color, b.Value,
            (double)b.Value / max,
            b.Overdue switch
            {
                0 => "",
                1 => T("1 atrasada"),
                _ => T("{0} atrasadas", b.Overdue),
            }));
    }

    /// <summary>
    /// The same collection instance is kept, so bindings stay attached; Clear raises a Reset, then
    /// each Add raises its own change.
    /// </summary>
    private static void Fill<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items) target.Add(item);
    }

    // Bindable

    [ObservableProperty]
    private string open = "0";

    [ObservableProperty]
    private string overdue = "0";

    [ObservableProperty]
    private string dueSoon = "0";

    [ObservableProperty]
    private string completed = "0";

    [ObservableProperty]
    private string created = "0";

    [ObservableProperty]
    private string averageDays = "—";

    [ObservableProperty]
    private string notes = "0";

    [ObservableProperty]
    private string groupTitle = T("Por coluna");

    // This is a choice of the user, not a property of the view: [<see cref="ObservableProperty"/>] generates the
    // notification field/Property, and the partial below raises the event so the owner redoes the calculation.
    [ObservableProperty]
    private bool includeArchived = true;

    /// <summary>
    /// The generated setter calls this only when the value really changes, so assigning the current
    /// value raises nothing. Archived tasks are included by default.
    /// </summary>
    partial void OnIncludeArchivedChanged(bool value) => IncludeArchivedChanged?.Invoke();

    /// <summary>Weekly volume: two bars per week, created and completed.</summary>
    public ObservableCollection<DashboardWeek> Weeks { get; } = [];

    public ObservableCollection<DashboardBar> Groups { get; } = [];

    public ObservableCollection<DashboardBar> People { get; } = [];

    public ObservableCollection<DashboardBar> Labels { get; } = [];

    public ObservableCollection<DashboardTotal> Totals { get; } = [];
}
