/*
 * Holds the list view's sort key, direction and chosen custom field, turns them into header labels
 * with an arrow, and orders task cards on request. Toggle and Forget are the only ways the field
 * or direction changes; every key or direction change notifies all fixed headers. Custom-column
 * labels come from ExtraHeader, which has no change notification of its own. Apply reads the
 * current state on each call and returns a new list without reordering the input. Every key except
 * None falls back to ascending title order for ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

public partial class ListSortState : ObservableObject
{
    /// <summary>
    /// A key change touches two headers at once, the old one losing its arrow and the new one
    /// gaining it, so all fixed headers are notified.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(
        nameof(TitleHeader), nameof(BoardHeader), nameof(ColumnHeader), nameof(OwnerHeader),
        nameof(PeopleHeader), nameof(PriorityHeader), nameof(DueHeader))]
    private ListSortKey _key = ListSortKey.None;

    [ObservableProperty, NotifyPropertyChangedFor(
        nameof(TitleHeader), nameof(BoardHeader), nameof(ColumnHeader), nameof(OwnerHeader),
        nameof(PeopleHeader), nameof(PriorityHeader), nameof(DueHeader))]
    private bool _descending;

    /// <summary>
    /// Atributo extra que detém a chave <see cref="ListSortKey.Extra"/>.
    /// </summary>
    public ListColumnOption? Extra { get; private set; }

    public string TitleHeader => Header(L.T("Tarefa"), ListSortKey.Title);
    public string BoardHeader => Header(L.T("Quadro"), ListSortKey.Board);

    /// <summary>
    /// Cabeçalho de uma coluna personalizada da lista — o rótulo, marcado com a seta quando ela é a
    /// que comanda o ordenamento.
    /// </summary>
    public string ExtraHeader(ListColumnOption option) =>
        Key == ListSortKey.Extra && Extra?.Id == option.Id
            ? option.Header + " " + (Descending ? "↓" : "↑")
            : option.Header;
    public string ColumnHeader => Header(L.T("Coluna"), ListSortKey.Column);
    public string OwnerHeader => Header(L.T("Dono"), ListSortKey.Owner);
    public string PeopleHeader => Header(L.T("Pessoas"), ListSortKey.People);
    public string PriorityHeader => Header(L.T("Prioridade"), ListSortKey.Priority);
    public string DueHeader => Header(L.T("Prazo"), ListSortKey.Due);

    /// <summary>
    /// With Key Priority and Descending true, PriorityHeader is the label followed by " ↓" and
    /// every other header is the bare label.
    /// </summary>
    private string Header(string label, ListSortKey key) =>
        Key == key ? label + " " + (Descending ? "↓" : "↑") : label;

    /// <summary>Tocou na coluna: a mesma coluna inverte a direção, outra coluna começa crescente.</summary>
    public void Toggle(ListSortKey key, ListColumnOption? extra = null)
    {
        // For fixed keys both ids are null and count as equal, so clicking Title twice flips the
        // direction; choosing another custom field under Extra resets to ascending.
        if (Key == key && Extra?.Id == extra?.Id) { Descending = !Descending; return; }
        Extra = extra;
        Descending = false;
        // Passa por "nenhum", senão o SetProperty não avisaria nada (cair na mesma chave com outro atributo).
        Key = ListSortKey.None;
        Key = key;
    }

    /// <summary>A configuração desistiu daquela coluna: a ordenação que morava nela não pode sobreviver.</summary>
    public void Forget(ListColumnOption option)
    {
        // Toggle(None) never matches an Extra key, so it clears Extra, resets to ascending and
        // sets Key to None.
        if (Key == ListSortKey.Extra && Extra?.Id == option.Id) Toggle(ListSortKey.None);
    }

    public List<TaskCardViewModel> Apply(
        IReadOnlyList<TaskCardViewModel> cards, TaskTitleLookup? titleOf = null)
    {
        // Unsorted still returns a copy in input order.
        if (Key == ListSortKey.None) return cards.ToList();

        var ci = StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true);

        // Board sorts board names in the chosen direction, but Column always sorts names ascending
        // and applies the direction only to column position.
        IOrderedEnumerable<TaskCardViewModel> ordered = Key switch
        {
            ListSortKey.Title => By(cards, c => c.Task.Title, ci),
            ListSortKey.Board => ThenBy(By(cards, c => c.BoardName, ci), c => c.ColumnPosition),
            // Tarefa sem o campo cai no fim — em qualquer das duas direções. Ordenar "invertido" o
            // campo inverteria só os vazios também e eles subiriam para o topo, que é o que esta
            // separação evita.
            ListSortKey.Extra when Extra is { } option => EmptyLast(
                cards, c => option.SortValue(c, titleOf ?? (_ => null)) is null,
                c => option.SortValue(c, titleOf ?? (_ => null)),
                Comparer<IComparable>.Create(Compare)),
            ListSortKey.Column => ThenBy(cards.OrderBy(c => c.BoardName, ci), c => c.ColumnPosition),
            ListSortKey.Owner => EmptyLast(cards, c => c.OwnerName is null, c => c.OwnerName ?? "", ci),
            ListSortKey.People => EmptyLast(cards, c => c.PeopleCount == 0, c => c.PeopleCount, Comparer<int>.Default),
            ListSortKey.Priority => By(cards, c => -(int)c.Task.Priority, Comparer<int>.Default),
            _ => EmptyLast(cards, c => c.Task.DueDate is null, c => c.Task.DueDate ?? DateOnly.MaxValue, Comparer<DateOnly>.Default),
        };

        // The title tiebreak is ascending whatever the direction.
        return ordered.ThenBy(c => c.Task.Title, ci).ToList();
    }

    // O comparador que as colunas de atributo usam: texto por cultura, sem diferenciar maiúsculas;
    // o resto pela ordem natural do tipo. Vazios ou tipos diferentes empatam.
    private static int Compare(IComparable a, IComparable b) =>
        a is string sa && b is string sb ? string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase)
        : a is not null && b is not null && a.GetType() == b.GetType() ? a.CompareTo(b)
        : 0;

    /// <summary>
    /// Sorting on the primary key honours Descending.
    /// </summary>
    private IOrderedEnumerable<TaskCardViewModel> By<T>(
        IEnumerable<TaskCardViewModel> cards, Func<TaskCardViewModel, T> key,
        IComparer<T> comparer) =>
        Descending ? cards.OrderByDescending(key, comparer) : cards.OrderBy(key, comparer);

    /// <summary>
    /// The secondary key also follows Descending.
    /// </summary>
    private IOrderedEnumerable<TaskCardViewModel> ThenBy<T>(
        IOrderedEnumerable<TaskCardViewModel> cards, Func<TaskCardViewModel, T> key) =>
        Descending ? cards.ThenByDescending(key) : cards.ThenBy(key);

    // Sem o campo vai para o FIM nas duas direções: numa invertida, sem essa separação, as que
    // não o têm ficariam no começo da lista.
    private IOrderedEnumerable<TaskCardViewModel> EmptyLast<T>(
        IEnumerable<TaskCardViewModel> cards, Func<TaskCardViewModel, bool> isEmpty,
        Func<TaskCardViewModel, T> key, IComparer<T> comparer)
    {
        // OrderBy on a bool puts false first, so filled cards always precede empty ones and the
        // direction only reorders inside each group. That is why the placeholders "" and
        // DateOnly.MaxValue never rank against real values.
        var filled = cards.OrderBy(isEmpty);
        return Descending ? filled.ThenByDescending(key, comparer) : filled.ThenBy(key, comparer);
    }
}
