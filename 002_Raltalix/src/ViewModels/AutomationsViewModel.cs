/*
 * A board's automations for the sheet: LoadAsync reads the rules with the board's columns, labels
 * and people (the pickers of the "new rule" form), Add sends the rule built from the chosen trigger
 * and action, each row's switch turns its rule on or off, and Delete removes one after the delete
 * confirmation. The form asks only for what the chosen trigger and action need, and the request
 * carries only that. User-facing refusals (the free plan's 402 among them) become Error.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>Automações do quadro: "quando … então …", cada uma com liga/desliga.</summary>
public partial class AutomationsViewModel : SheetViewModel
{
    /// <summary>
    /// The board whose rules, columns, labels and people this sheet reads; every server call passes
    /// it.
    /// </summary>
    private readonly Guid _boardId;
    private readonly IAutomationService _automations;
    private readonly IBoardQueries _queries;
    private readonly IPeopleService _people;
    private readonly IDialogService _dialogs;

    public AutomationsViewModel(Guid boardId, IAutomationService automations, IBoardQueries queries,
        IPeopleService people, IDialogService dialogs)
    {
        _boardId = boardId;
        _automations = automations;
        _queries = queries;
        _people = people;
        _dialogs = dialogs;
        // The form starts on the first trigger, action and priority, so Trigger and Action always
        // have a choice to read; the column, label and member pickers stay null until LoadAsync
        // fills them.
        _selectedTrigger = Triggers[0];
        _selectedAction = Actions[0];
        _selectedPriority = Priorities[0];
    }

    public override string Title => L.T("Automações");

    /// <summary>Os gatilhos possíveis.</summary>
    public static IReadOnlyList<Choice> Triggers =>
    [
        new(L.T("Uma tarefa for criada"), AutomationTrigger.TaskCreated),
        new(L.T("Uma tarefa entrar na coluna"), AutomationTrigger.MovedToColumn),
        new(L.T("Uma tarefa for concluída"), AutomationTrigger.Completed),
        new(L.T("O prazo de uma tarefa passar"), AutomationTrigger.DuePassed),
    ];

    /// <summary>As ações possíveis.</summary>
    public static IReadOnlyList<Choice> Actions =>
    [
        new(L.T("Mover para a coluna"), AutomationAction.MoveToColumn),
        new(L.T("Adicionar a etiqueta"), AutomationAction.AddLabel),
        new(L.T("Mudar a prioridade"), AutomationAction.SetPriority),
        new(L.T("Incluir a pessoa"), AutomationAction.AddPerson),
        new(L.T("Definir o prazo"), AutomationAction.SetDueInDays),
        new(L.T("Arquivar"), AutomationAction.Archive),
        new(L.T("Arquivar depois de alguns dias na coluna"), AutomationAction.ArchiveAfterDays),
    ];

    /// <summary>
    /// Like Triggers and Actions, this list is built anew on each read, so L.T runs again every
    /// time it is read.
    /// </summary>
    public static IReadOnlyList<Choice> Priorities =>
    [
        new(L.T("Alta"), TaskPriority.High),
        new(L.T("Média"), TaskPriority.Medium),
        new(L.T("Baixa"), TaskPriority.Low),
    ];

    public ObservableCollection<AutomationItem> Automations { get; } = [];
    public bool HasAutomations => Automations.Count > 0;

    /// <summary>The board's columns, labels and people, for the pickers.</summary>
    public ObservableCollection<Choice> Columns { get; } = [];
    public ObservableCollection<Choice> Labels { get; } = [];
    public ObservableCollection<Choice> Members { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(TriggerNeedsColumn))]
    private Choice _selectedTrigger;

    /// <summary>
    /// TriggerNeedsColumn is raised from the action too, because ArchiveAfterDays asks for the
    /// trigger's column.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TriggerNeedsColumn), nameof(ActionNeedsColumn), nameof(ActionNeedsLabel),
        nameof(ActionNeedsPriority), nameof(ActionNeedsMember), nameof(ActionNeedsDays), nameof(DaysLabel))]
    private Choice _selectedAction;

    [ObservableProperty] private Choice? _selectedTriggerColumn;
    [ObservableProperty] private Choice? _selectedActionColumn;
    [ObservableProperty] private Choice? _selectedLabel;
    [ObservableProperty] private Choice _selectedPriority;
    [ObservableProperty] private Choice? _selectedMember;
    /// <summary>
    /// A decimal for the number box; AddAsync cuts it to an int, and null sends no days.
    /// </summary>
    [ObservableProperty] private decimal? _days = 1;
    [ObservableProperty] private string? _error;

    /// <summary>
    /// The selected choices' values, read back as the enums they were built with.
    /// </summary>
    private AutomationTrigger Trigger => SelectedTrigger.As<AutomationTrigger>();
    private AutomationAction Action => SelectedAction.As<AutomationAction>();

    /// <summary>
    /// Archiving after some days counts them in a column, which the rule takes from the trigger's
    /// column, so that action asks for it too.
    /// </summary>
    public bool TriggerNeedsColumn => Trigger == AutomationTrigger.MovedToColumn || Action == AutomationAction.ArchiveAfterDays;
    public bool ActionNeedsColumn => Action == AutomationAction.MoveToColumn;
    public bool ActionNeedsLabel => Action == AutomationAction.AddLabel;
    public bool ActionNeedsPriority => Action == AutomationAction.SetPriority;
    public bool ActionNeedsMember => Action == AutomationAction.AddPerson;
    public bool ActionNeedsDays => Action is AutomationAction.SetDueInDays or AutomationAction.ArchiveAfterDays;

    public string DaysLabel => Action == AutomationAction.ArchiveAfterDays
        ? L.T("dias na coluna")
        : L.T("dias depois do gatilho");

    [RelayCommand]
    private async Task LoadAsync()
    {
        Error = null;
        try
        {
            // The four reads start together and WhenAll waits for all of them, so the pickers are
            // filled only when every read has succeeded. If one fails with a user-facing
            // exception, Error shows it and the lists keep what they had; any other exception goes
            // on up.
            var board = TaskScope.Board(_boardId);
            var rules = _automations.GetAsync(_boardId);
            var columns = _queries.GetColumnsAsync(board);
            var labels = _queries.GetLabelsAsync(board);
            var people = _people.GetBoardPeopleAsync(_boardId);
            await Task.WhenAll(rules, columns, labels, people);

            // Columns follow their Position, so the pickers list them in board order.
            Fill(Columns, columns.Result.OrderBy(c => c.Position).Select(c => new Choice(c.Name, c.Id)));
            Fill(Labels, labels.Result.Select(l => new Choice(l.Name, l.Id)));
            Fill(Members, people.Result.Select(p => new Choice(p.Name, p.UserId)));
            // A picker gets the first item only when nothing is selected yet; with an empty list
            // it stays null, and AddAsync then sends null for it.
            SelectedTriggerColumn ??= Columns.FirstOrDefault();
            SelectedActionColumn ??= Columns.FirstOrDefault();
            SelectedLabel ??= Labels.FirstOrDefault();
            SelectedMember ??= Members.FirstOrDefault();
            ShowRules(rules.Result);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { Error = ex.Message; }
    }

    /// <summary>
    /// The same collection is cleared and refilled, so the views bound to it see the new items
    /// without a new binding.
    /// </summary>
    private static void Fill(ObservableCollection<Choice> list, IEnumerable<Choice> items)
    {
        list.Clear();
        foreach (var item in items) list.Add(item);
    }

    private void ShowRules(IEnumerable<BoardAutomation> rules)
    {
        Automations.Clear();
        // Each row gets SetEnabledAsync as the callback its switch calls.
        foreach (var rule in rules) Automations.Add(new AutomationItem(rule, SetEnabledAsync));
        // HasAutomations is computed from Count, so its change is raised here after the list is
        // rebuilt.
        OnPropertyChanged(nameof(HasAutomations));
    }

    /// <summary>
    /// The server is told of the switch; a user-facing refusal only sets Error.
    /// </summary>
    private async Task SetEnabledAsync(AutomationItem item, bool enabled)
    {
        Error = null;
        try { await _automations.SetEnabledAsync(item.Automation.Id, enabled); }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { Error = ex.Message; }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        Error = null;
        // Fields the chosen trigger and action do not use go as null. For example, the trigger
        // "created" with the action ArchiveAfterDays and Days 3.7 sends the trigger column (asked
        // for by the action), no action column, label, priority or member, and 3 days.
        var request = new AutomationRequest(
            Trigger,
            TriggerNeedsColumn ? SelectedTriggerColumn?.As<Guid>() : null,
            Action,
            ActionNeedsColumn ? SelectedActionColumn?.As<Guid>() : null,
            ActionNeedsLabel ? SelectedLabel?.As<Guid>() : null,
            ActionNeedsPriority ? SelectedPriority.As<TaskPriority>() : null,
            ActionNeedsMember ? SelectedMember?.As<Guid>() : null,
            ActionNeedsDays && Days is { } days ? (int)days : null);
        try
        {
            await _automations.AddAsync(_boardId, request);
            // After an add, the rules are read again from the server rather than built from the
            // request, so the list shows the rule as it was stored.
            ShowRules(await _automations.GetAsync(_boardId));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { Error = ex.Message; }
    }

    [RelayCommand]
    private async Task DeleteAsync(AutomationItem item)
    {
        // Nothing changes before the confirmation; a cancel returns with Error left as it was.
        if (!await DeleteConfirmation.ConfirmDeleteAsync(_dialogs,
                L.T("Apagar a automação \"{0}\"?", item.Description), L.T("Apagar")))
            return;
        Error = null;
        try
        {
            await _automations.DeleteAsync(item.Automation.Id);
            // The row is removed only after the server delete succeeds; on a refusal it stays and
            // Error shows why.
            Automations.Remove(item);
            OnPropertyChanged(nameof(HasAutomations));
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { Error = ex.Message; }
    }
}
