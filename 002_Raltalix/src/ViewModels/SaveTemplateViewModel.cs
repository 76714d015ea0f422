/*
 * Saves an existing board, identified by the id given at construction, as a template. The template
 * can optionally include its tasks and be shared with the user's team. The name starts as the
 * board's name. LoadAsync fills the team name and admin flags. SaveAsync sends name, description,
 * the tasks switch and the effective share flag, then sets Saved and closes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Templates;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>O sheet de '⋯' ▸ Salvar como modelo: estrutura + propriedades (padrão) ou, com o switch
/// marcado, tarefas, listas e respostas. Não inclui membros nem histórico.</summary>
public partial class SaveTemplateViewModel : SheetViewModel
{
    private readonly Guid _boardId;
    private readonly ITemplateService _templateService;
    private readonly ICompanyService _companyService;

    [ObservableProperty] private string _templateName;
    [ObservableProperty] private string _description;
    [ObservableProperty] private bool _includeTasks;
    [ObservableProperty] private bool _share;
    [ObservableProperty] private bool _canShare;
    [ObservableProperty] private bool _onlyAdminShares;
    [ObservableProperty] private string? _companyName;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _savedMessage;

    public SaveTemplateViewModel(Guid boardId, string boardName, ITemplateService templateService, ICompanyService companyService)
    {
        _boardId = boardId;
        _templateService = templateService;
        _companyService = companyService;
        _templateName = boardName;
        _description = string.Empty;
    }

    public override string Title => L.T("Salvar como modelo");

    /// <summary>O modelo foi gravado — para a janela principal avisar que a lista de modelos mudou.</summary>
    public bool Saved { get; private set; }

    /// <summary>O rótulo do switch, com o nome da equipa — por isso um campo e não um XAML.</summary>
    public string ShareText => L.T("Compartilhar com a equipe {0}", CompanyName);

    partial void OnCompanyNameChanged(string? value) => OnPropertyChanged(nameof(ShareText));

    [RelayCommand]
    private async Task LoadAsync()
    {
        // No exception filter guards this call, so a failure propagates out of the command and
        // CanShare stays false.
        var company = await _companyService.GetMineAsync();
        CompanyName = company?.Name;
        // A null company makes both flags false. A non-admin gets only OnlyAdminShares.
        CanShare = company is { IsAdmin: true };
        OnlyAdminShares = company is { IsAdmin: false };
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        ErrorMessage = null;

        try
        {
            // Share counts only with CanShare, so a non-admin or unloaded sheet saves a personal
            // template. Saved is set only after the service call returns.
            await _templateService.SaveFromBoardAsync(_boardId, new SaveTemplateRequest(TemplateName, Description, IncludeTasks, Share && CanShare));
            Saved = true;
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            // The sheet stays open with the message, and Saved stays false.
            ErrorMessage = ex.Message;
        }
    }
}
