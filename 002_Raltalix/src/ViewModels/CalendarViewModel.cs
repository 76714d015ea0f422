/*
 * Builds a six-week month grid whose days carry tasks by due date, the ordered task list of the
 * selected day, and a count of tasks with no due date. SetCards stores the cards and rebuilds
 * everything. Changing Month rebuilds the grid. Changing SelectedDate only moves the selection
 * flags and refills the day list. Both lists are synced in place through CollectionSync, so day
 * and card objects that did not change are kept. All titles come from localization keys translated
 * through T.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;
    public partial class CalendarViewModel : ObservableObject
    {
        /// <summary>
        /// Indexed by (int)DayOfWeek, so index 0 is Sunday; DayNames uses the same order.
        /// </summary>
        private static readonly string[] ShortDayNames = [Key("Dom"), Key("Seg"), Key("Ter"), Key("Qua"), Key("Qui"), Key("Sex"), Key("Sáb")];
        /// <summary>
        /// Indexed by month number minus one, as in MonthNames[Month.Month - 1].
        /// </summary>
        private static readonly string[] MonthNames =
        [
            Key("janeiro"), Key("fevereiro"), Key("março"), Key("abril"), Key("maio"), Key("junho"),
            Key("julho"), Key("agosto"), Key("setembro"), Key("outubro"), Key("novembro"), Key("dezembro")
        ];
        private static readonly string[] DayNames =
        [
            Key("Domingo"), Key("Segunda"), Key("Terça"), Key("Quarta"), Key("Quinta"), Key("Sexta"), Key("Sábado")
        ];

        /// <summary>
        /// The constructor and commands always set this to day 1 of a month, and Build relies on
        /// that to find the grid's first Sunday.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(MonthTitle))]
        private DateOnly _month;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedDayTitle))]
        private DateOnly _selectedDate;

        [ObservableProperty]
        private int _withoutDueCount;

        /// <summary>
        /// Empty until SetCards runs, so Build and FillSelectedDay work on an empty set before any
        /// cards arrive.
        /// </summary>
        private IReadOnlyList<TaskCardViewModel> _cards = Array.Empty<TaskCardViewModel>();

        public CalendarViewModel()
        {
            var today = Today;
            _month = new DateOnly(today.Year, today.Month, 1);
            _selectedDate = today;
        }

        /// <summary>
        /// Translates on every read, so the names follow the current language.
        /// </summary>
        public static IReadOnlyList<string> WeekdayNames => ShortDayNames.Select(d => T(d)).ToList();
        public string MonthTitle
        {
            get
            {
                var title = T("{0} de {1}", T(MonthNames[Month.Month - 1]), Month.Year);
                // Upper-cases only the first character of the translated title and leaves the rest
                // as translated.
                return char.ToUpperInvariant(title[0]) + title.Substring(1);
            }
        }
        public string SelectedDayTitle => T("{0}, {1} de {2}", T(DayNames[(int)SelectedDate.DayOfWeek]), SelectedDate.Day, T(MonthNames[SelectedDate.Month - 1]));
        public bool SelectedDayIsEmpty => SelectedDayTasks.Count == 0;
        public string WithoutDueText => WithoutDueCount == 1
            ? T("1 tarefa sem prazo não aparece no calendário.")
            : T("{0} tarefas sem prazo não aparecem no calendário.", WithoutDueCount);
        public bool HasWithoutDue => WithoutDueCount > 0;

        public ObservableCollection<CalendarDayViewModel> Days { get; } = new();
        public ObservableCollection<TaskCardViewModel> SelectedDayTasks { get; } = new();

        private static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

        public void SetCards(IReadOnlyList<TaskCardViewModel> cards)
        {
            _cards = cards;
            WithoutDueCount = cards.Count(c => c.Task.DueDate is null);
            Build();
        }

        private void Build()
        {
            var today = Today;
            // Steps back to the Sunday on or before day 1. If the 1st is a Wednesday (DayOfWeek
            // 3), the grid starts three days earlier.
            var first = Month.AddDays(-(int)Month.DayOfWeek); // domingo
            // Each date's tasks are ordered the same way as the selected-day list; groups for
            // dates outside the 42 cells are never looked up.
            var byDate = _cards.Where(c => c.Task.DueDate != null)
                .GroupBy(c => c.Task.DueDate!.Value)
                .ToDictionary(g => g.Key, g => (IReadOnlyList<TaskCardViewModel>)Order(g).ToList());

            // 42 cells make six weeks, enough for any month: a 31-day month starting on Saturday
            // needs 6 + 31 = 37 cells.
            var days = Enumerable.Range(0, 42)
                .Select(i => first.AddDays(i))
                .Select(date => new CalendarDayViewModel(date, date.Month == Month.Month, date == today,
                    byDate.GetValueOrDefault(date, Array.Empty<TaskCardViewModel>())) { IsSelected = date == SelectedDate });
            // An existing day object is kept only when its date, month flag, today flag and task
            // references all match; otherwise a new object replaces it.
            Days.SyncBy(days, d => d.Date, d => d.Date, d => d, (old, day) =>
                old.IsCurrentMonth == day.IsCurrentMonth && old.IsToday == day.IsToday && old.Tasks.SequenceEqual(day.Tasks));
            FillSelectedDay();
        }

        private void FillSelectedDay()
        {
            // Filters all cards again instead of reading Days, so it also works when the selected
            // date lies outside the grid.
            SelectedDayTasks.SyncTo(Order(_cards.Where(c => c.Task.DueDate == SelectedDate)).ToList());
            OnPropertyChanged(nameof(SelectedDayIsEmpty));
        }

        /// <summary>
        /// Open tasks come first, then High priority, then title ignoring case (every task has a
        /// priority). For example, an open Low task sorts before a done High task.
        /// </summary>
        private static IEnumerable<TaskCardViewModel> Order(IEnumerable<TaskCardViewModel> cards) =>
            cards.OrderBy(c => c.IsDone).ThenByDescending(c => c.Task.Priority == Core.Enums.TaskPriority.High)
                .ThenBy(c => c.Task.Title, StringComparer.CurrentCultureIgnoreCase);

        partial void OnMonthChanged(DateOnly value) => Build();
        partial void OnSelectedDateChanged(DateOnly value)
        {
            // Updates the flags on existing day objects instead of rebuilding the grid.
            foreach (var day in Days) day.IsSelected = day.Date == value;
            FillSelectedDay();
        }
        partial void OnWithoutDueCountChanged(int value)
        {
            OnPropertyChanged(nameof(WithoutDueText));
            OnPropertyChanged(nameof(HasWithoutDue));
        }

        [RelayCommand]
        private void PreviousMonth() => Month = Month.AddMonths(-1);

        [RelayCommand]
        private void NextMonth() => Month = Month.AddMonths(1);

        [RelayCommand]
        private void GoToToday()
        {
            var today = Today;
            Month = new DateOnly(today.Year, today.Month, 1);
            SelectedDate = today;
        }

        [RelayCommand]
        private void SelectDay(CalendarDayViewModel day)
        {
            // Selection is set before Month, so the rebuild for a day from another month already
            // marks it selected.
            SelectedDate = day.Date;
            if (!day.IsCurrentMonth) Month = new DateOnly(day.Date.Year, day.Date.Month, 1);
        }
    }
