/*
 * Holds small view-model types for dialogs, chiefly the new-board dialog. Its load step rebuilds
 * the option list with a Blank entry first, then the saved templates. Choose keeps at most one
 * option flagged. Delete removes a template after confirmation, and create builds the board from
 * the selected template or as a blank board. The dialog closes only when it records a created
 * board or a template request, which the caller reads afterwards. The load step must run before
 * delete or create, because the fallbacks rely on Templates[0] being Blank.
 */
using Raltalix.Core.Models;
using Raltalix.Core.Templates;
using Raltalix.Services;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Interfaces;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>
/// A button in a bulk-action dialog.
/// </summary>
public record BulkChoice(
    string Name,
    string? Color,
    System.Windows.Input.ICommand Command,
    object Parameter,
    string? Detail = null)
{
    /// <summary>
    /// These flags let the view hide the optional swatch and detail line.
    /// </summary>
    public bool HasColor => Color is not null;
    public bool HasDetail => Detail is not null;
}

/// <summary>
/// Aviso opcional exibido na tela principal.
/// </summary>
public sealed record ActionNotice(string Message, string? ActionText = null, Func<Task>? Action = null)
{
    /// <summary>
    /// ActionText may still be null when an action is given.
    /// </summary>
    public bool HasAction => Action is not null;
}

/// <summary>A template as offered in the new-board dialog — "Blank" plus the saved ones.</summary>
public partial class TemplateOption : ObservableObject
{
    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// A null template is the Blank option.
    /// </summary>
    public TemplateOption(BoardTemplate? template)
    {
        Template = template;
    }

    public BoardTemplate? Template { get; }
    public string Name => Template?.Name ?? L.T("Em branco");

    public string Description => Template?.Description
        ?? L.T("As colunas padrão (A fazer, Em andamento, Aguardando, Concluído), sem etiquetas.");

    /// <summary>What the template carries, in one line — the columns, the labels, the task
    /// count.</summary>
    public string Details => Template is null
        ? string.Empty
        : string.Join(" · ",
            new string?[]
            {
                L.T("{0} colunas", Template.Content.Columns.Count),
                Template.Content.Labels.Count > 0 ? L.T("{0} etiquetas", Template.Content.Labels.Count) : null,
                Template.TaskCount switch
                {
                    <= 0 => null,
                    1 => L.T("1 tarefa"),
                    var count => L.T("{0} tarefas", count)
                }
            }.OfType<string>());

    /// <summary>Where the template lives — Raltalix's, published by the team, or its owner's.</summary>
    public string Origin => Template is { BuiltIn: false } t
        ? (t.Shared ? L.T("Da equipe · {0}", t.OwnerName) : L.T("Seu"))
        : "Raltalix";

    /// <summary>
    /// Blank and built-in options are never deletable; the rest defer to the template's own flag.
    /// </summary>
    public bool CanDelete => Template is { BuiltIn: false } t && t.CanDelete;
}

/// <summary>
/// Choose a template, name the board, create it.
/// </summary>
public partial class NewBoardViewModel : SheetViewModel
{
    private readonly IBoardService _boardService;
    private readonly ITemplateService _templates;
    private readonly IDialogService _dialogs;
    [ObservableProperty]
    private string _boardName = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Set only through Choose, so it matches the one option whose IsSelected is true.
    /// </summary>
    [ObservableProperty]
    private TemplateOption? _selected;

    public NewBoardViewModel(IBoardService boardService, ITemplateService templateService, IDialogService dialogs)
    {
        _boardService = boardService;
        _templates = templateService;
        _dialogs = dialogs;
    }

    public override string Title => L.T("Novo quadro");
    public ObservableCollection<TemplateOption> Templates { get; } = [];
    /// <summary>
    /// Stays null unless creation succeeded.
    /// </summary>
    public Guid? CreatedBoardId { get; private set; }

    /// <summary>Cria um modelo no lugar — a janela principal abre o editor em sequência.</summary>
    public bool CreateTemplateRequested { get; private set; }

    /// <summary>Preselects a template when the dialog opens. Ignored while the named template
    /// isn't offered.</summary>
    public Guid? PreselectTemplateId { get; init; }

    [RelayCommand]
    private async Task LoadAsync()
    {
        var all = await _templates.GetAllAsync();
        // Clearing first keeps repeated loads from duplicating options.
        Templates.Clear();
        Templates.Add(new TemplateOption(null));
        foreach (var template in all)
        {
            Templates.Add(new TemplateOption(template));
        }
        // Guid? comparison treats null == null as a match, so with no PreselectTemplateId the
        // Blank option is chosen. An id that matches no template falls back to Templates[0], which
        // is also Blank.
        Choose(Templates.FirstOrDefault(t => t.Template?.Id == PreselectTemplateId) ?? Templates[0]);
    }

    [RelayCommand]
    private void CreateTemplate()
    {
        // Set before Close so the caller sees it once the sheet has closed.
        CreateTemplateRequested = true;
        Close();
    }

    [RelayCommand]
    private void Choose(TemplateOption? option)
    {
        foreach (var other in Templates)
        {
            // Reference equality flags at most one option; a null option clears them all.
            other.IsSelected = ReferenceEquals(other, option);
        }
        Selected = option;
    }

    [RelayCommand]
    private async Task DeleteTemplateAsync(TemplateOption option)
    {
        var template = option.Template;
        // The Blank option returns at once without asking.
        if (template is null
            || !await DeleteConfirmation.ConfirmDeleteAsync(
                _dialogs,
                L.T("Apagar o modelo \"{0}\"? Quadros criados com ele continuam como estão.", template.Name),
                L.T("Apagar")))
        {
            return;
        }
        // If DeleteAsync throws, the option stays in the list and the selection is left unchanged.
        await _templates.DeleteAsync(template.Id);
        Templates.Remove(option);
        // Blank is never deletable, so Templates[0] is still Blank here.
        if (ReferenceEquals(option, Selected))
        {
            Choose(Templates[0]);
        }
    }

    [RelayCommand]
    private async Task CreateAsync()
    {
        ErrorMessage = null;
        // An empty or whitespace name falls back to the template's name. For example, "  " with a
        // template named "Sprint" creates "Sprint", while "  " with Blank passes an empty string
        // to the board service.
        var name = string.IsNullOrWhiteSpace(BoardName) ? Selected?.Template?.Name : BoardName;
        try
        {
            // The core exception's text IS the user message — the shell may show it as-is.
            var board = Selected?.Template is { } template
                ? await _templates.CreateBoardAsync(template.Id, name ?? template.Name)
                : await _boardService.CreateBoardAsync(name ?? string.Empty);
            // The dialog closes only on success, so a failure keeps it open with the error shown.
            CreatedBoardId = board.Id;
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // Only exceptions that ErrorReporter.IsUserFacing accepts are caught and shown. Any
            // other exception propagates out of the command.
            ErrorMessage = ex.Message;
        }
    }
}
