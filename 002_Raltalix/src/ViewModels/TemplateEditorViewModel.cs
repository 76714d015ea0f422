/*
 * Builds a reusable board template (columns, labels and custom fields, no tasks) and sends it to
 * the template service. The constructor seeds the default new-board columns. LoadAsync reads the
 * user's company to fill the team name and admin flags. Until it succeeds, CanShare stays false,
 * so any save creates a personal template. SaveAsync flattens the inherited Columns, Labels and
 * Fields into an ImportedBoard with Source set to Template, then keeps the service's result in
 * Created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>"Criar modelo": nome, descrição, colunas, rótulos e personalização do quadro — sem tarefas,
/// membros nem checklists (um modelo é a *estrutura* reaplicável de um quadro).
/// Reusa a mesma seleção de colunas, cores de rótulo e cores/tipos de campo da importação
/// (<see cref="BoardStructureViewModel"/>), para que o resultado seja navegável e editável.</summary>
public partial class TemplateEditorViewModel : BoardStructureViewModel
{
    private readonly ITemplateService _templateService;
    private readonly ICompanyService _companyService;

    // Compartilhar com a equipa — só administradores da equipa podem; CanShare espelha isso no ecrã.
    [ObservableProperty] private bool _share;
    [ObservableProperty] private bool _canShare;
    [ObservableProperty] private bool _onlyAdminShares;
    [ObservableProperty] private string? _companyName;
    [ObservableProperty] private string _templateName = string.Empty;
    [ObservableProperty] private string _description = string.Empty;

    public TemplateEditorViewModel(ITemplateService templateService, ICompanyService companyService, IDialogService dialogs) : base(dialogs)
    {
        _templateService = templateService;
        _companyService = companyService;

        // Default: as colunas de um quadro novo.
        foreach (var (name, done) in DefaultBoardTemplate.Columns)
            Columns.Add(new EditableColumn { Name = name, Kind = ColumnKindOption.For(done ? ColumnKind.Done : ColumnKind.Normal) });
    }

    public override string Title => L.T("Criar modelo");
    public override string ColumnsHint => L.T("A ordem aqui é a do kanban dos quadros criados com este modelo. Mover uma tarefa para uma coluna concluída conclui a tarefa.");

    /// <summary>O rótulo do sheet de partilha, com o nome da equipa — por isso um campo e não um XAML.</summary>
    public string ShareText => L.T("Compartilhar com a equipe {0}", CompanyName);

    /// <summary>O modelo criado, para a janela principal avisar que a lista mudou.</summary>
    public BoardTemplate? Created { get; private set; }

    /// <summary>
    /// ShareText is computed, so the generated change hook has to raise its notification by hand
    /// whenever CompanyName changes.
    /// </summary>
    partial void OnCompanyNameChanged(string? value) => OnPropertyChanged(nameof(ShareText));

    [RelayCommand]
    private async Task LoadAsync()
    {
        try
        {
            var company = await _companyService.GetMineAsync();
            CompanyName = company?.Name;
            // A null company fails both patterns, so CanShare and OnlyAdminShares are both false.
            // A non-admin member gets only OnlyAdminShares.
            CanShare = company is { IsAdmin: true };
            OnlyAdminShares = company is { IsAdmin: false };
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // Sem rede: fica a criar pessoal — nada bloqueado num ecrã que já abriu.
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Converte colunas, rótulos e campos em estrutura da mesma forma que na importação.
        ErrorMessage = null;

        var preview = new ImportedBoard
        {
            Name = TemplateName,
            Source = ImportSource.Template,
            Columns = Columns.Select(c => new ImportedColumn { Name = c.Name, Kind = c.Kind.Kind, Color = c.Color, MaxTasks = c.MaxTasks }).ToList(),
            Labels = Labels.Select(l => new ImportedLabel { Name = l.Name, Color = l.Color }).ToList(),
            Fields = Fields.Select(f => f.ToField()).Select(f => new ImportedField
            {
                Name = f.Name,
                Type = f.Type,
                Currency = f.Currency,
                ShowOnCard = f.ShowOnCard,
                Options = f.Options.Select(o => new ImportedOption(o.Name, o.Color)).ToList(),
            }).ToList(),
        };

        try
        {
            // Share is sent only together with CanShare, so a ticked switch from a non-admin, or
            // before LoadAsync, still saves a personal template. Created is set before Close so
            // the caller can read it once the sheet is gone.
            Created = await _templateService.CreateAsync(new NewTemplateRequest(TemplateName, Description, Share && CanShare, preview));
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // The editor stays open showing the message, and Created is left unchanged.
            ErrorMessage = ex.Message;
        }
    }
}
