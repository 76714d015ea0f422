/*
 * Turns task cards into Gantt rows. SetCards keeps only cards with a start or due date, sorts the
 * top-level rows by start, end and title, and places each one's subtasks right after it. It then
 * sets the visible range From–To around the rows and today, and counts the undated cards for a
 * notice. Remember stores the undated cards before building, so SetScale can rebuild from the
 * current rows plus those stored cards and still report them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>
/// Uma linha do mapa de Gantt: a tarefa, o intervalo da barra e os atributos visuais.
/// </summary>
public record TimelineRow(TaskCardViewModel Card, DateOnly Start, DateOnly End, bool IsMilestone, bool IsSubtask)
{
    public string Title => Card.Task.Title;

    public Guid Id => Card.Task.Id;

    public DateOnly? CompletedOn => Card.CompletedOn;

    /// <summary>Primeiro dia visível: pode recuar para acomodar a conclusão.</summary>
    public DateOnly First => CompletedOn is { } done && done < Start ? done : Start;

    /// <summary>Último dia visível: pode avançar para acomodar a conclusão.</summary>
    public DateOnly Last => CompletedOn is { } done && done > End ? done : End;
}

/// <summary>
/// Linha do tempo (Gantt) do quadro.
/// </summary>
/// <remarks>
/// Cada linha vai de <see cref="BoardTask.StartDate"/> a <see cref="BoardTask.DueDate"/>; a que tem
/// uma sozinha vira um marco, e a que não tem nenhuma conta-se à parte. Não se arrastam barras nem
/// muda nada por aqui.
/// </remarks>
public partial class TimelineViewModel : ObservableObject
{
    [ObservableProperty]
    private IReadOnlyList<TimelineRow> _rows = Array.Empty<TimelineRow>();

    [ObservableProperty]
    private DateOnly _from;

    [ObservableProperty]
    private DateOnly _to;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DayWidth), nameof(IsDays), nameof(IsWeeks), nameof(IsMonths))]
    private TimelineScale _scale;

    [ObservableProperty]
    private string _withoutDatesText = string.Empty;

    [ObservableProperty]
    private bool _hasWithoutDates;

    [ObservableProperty]
    private bool _isEmpty;

    /// <summary>Largura de um dia na escala actual.</summary>
    public double DayWidth => Scale switch
    {
        TimelineScale.Weeks => 14,
        TimelineScale.Months => 5,
        _ => 36
    };

    public bool IsDays => Scale == TimelineScale.Days;

    public bool IsWeeks => Scale == TimelineScale.Weeks;

    public bool IsMonths => Scale == TimelineScale.Months;

    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    public void SetCards(IReadOnlyList<TaskCardViewModel> cards)
    {
        var dated = cards.Where(c => c.Task.StartDate is not null || c.Task.DueDate is not null).ToList();
        // Duplicate task ids among the dated cards make ToDictionary throw.
        var byId = dated.ToDictionary(c => c.Task.Id);

        var rows = new List<TimelineRow>();
        // A card is a root when it has no parent or its parent is undated, so a subtask of an
        // undated task shows as a top-level row.
        foreach (var root in dated
                     .Where(card => card.Task.ParentTaskId is not { } parent || !byId.ContainsKey(parent))
                     .Select(card => Row(card, isSubtask: false))
                     .OrderBy(r => r.Start).ThenBy(r => r.End).ThenBy(r => r.Title, StringComparer.CurrentCultureIgnoreCase))
        {
            rows.Add(root);
            // Each subtask is placed only after the root whose Id matches its ParentTaskId.
            rows.AddRange(dated
                .Where(card => card.Task.ParentTaskId == root.Id)
                .Select(card => Row(card, isSubtask: true))
                .OrderBy(r => r.Start).ThenBy(r => r.End));
        }

        var today = Today;
        var from = rows.Count > 0 ? rows.Min(r => r.First) : today;
        var to = rows.Count > 0 ? rows.Max(r => r.Last) : today;
        // Example: rows from day 10 to day 20 with today on day 15 give From on day 3 and To on
        // day 41 at the Days scale, or day 80 at the others.
        From = (from < today ? from : today).AddDays(-7);
        // To's padding depends on Scale, which is why a scale change must rebuild the rows.
        To = (to > today ? to : today).AddDays(Scale == TimelineScale.Days ? 21 : 60);
        Rows = rows;
        IsEmpty = rows.Count == 0;

        // O que fica de fora são as que não têm a menor ideia de quando começam nem quando acabam.
        var withoutDates = cards.Count - dated.Count;
        HasWithoutDates = withoutDates > 0;
        WithoutDatesText = withoutDates == 1
            ? L.T("1 tarefa sem início nem prazo não aparece na linha do tempo.")
            : L.T("{0} tarefas sem início nem prazo não aparecem na linha do tempo.", withoutDates);
    }

    [RelayCommand]
    private void SetScale(TimelineScale scale)
    {
        Scale = scale;
        // Order does not matter here because SetCards sorts again.
        SetCards(Rows.Select(r => r.Card).Concat(_withoutDates).ToList());
    }

    /// <summary>O bolso das tarefas sem datas: guarda-as para voltarem a contar quando a escala muda.</summary>
    private IReadOnlyList<TaskCardViewModel> _withoutDates = Array.Empty<TaskCardViewModel>();

    public void Remember(IReadOnlyList<TaskCardViewModel> cards)
    {
        // Filled before SetCards so a later SetScale still has the undated cards.
        _withoutDates = cards.Where(c => c.Task.StartDate is null && c.Task.DueDate is null).ToList();
        SetCards(cards);
    }

    public event EventHandler? ScrollToTodayRequested;

    [RelayCommand]
    private void GoToToday() => ScrollToTodayRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Um marco pode não ter prazo, ou não ter início.</summary>
    private static TimelineRow Row(TaskCardViewModel card, bool isSubtask)
    {
        var start = card.Task.StartDate;
        var due = card.Task.DueDate;
        // A milestone gets the same day for start and end. The null-forgiving accesses hold
        // because SetCards passes only cards with at least one date.
        return start is { } s && due is { } d
            ? new TimelineRow(card, s, d, IsMilestone: false, isSubtask)
            : new TimelineRow(card, start ?? due!.Value, due ?? start!.Value, IsMilestone: true, isSubtask);
    }
}
