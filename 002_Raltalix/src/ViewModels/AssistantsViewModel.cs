/*
 * Prepares the sheet that hands an editable request to an external assistant. The constructor
 * turns the connected apps into options, picks the starting selection, and fills the request and
 * presets from the board name. Every prompt builder starts from Prompt, so all requests open the
 * same way. OpenAsync needs an openable selection. It saves that name, tries the Android app
 * first, then falls back to OpenUrl, and either closes the sheet or sets Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Api;
using Raltalix.Core.Localization;
using Raltalix.Services;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;

/// <summary>Prepara uma comanda (prompt) para um assistente externo que opera o Raltalix
/// pelo MCP. O Raltalix só abre o assistente com o prompt pronto; o assistente é quem
/// conversa com a IA e executa a ação.</summary>
public partial class AssistantsViewModel : SheetViewModel
{
    public AssistantsViewModel(
        IEnumerable<ConnectedAppInfo> connected,
        string? boardName,
        string mcpUrl,
        string? lastAssistant = null,
        string? prompt = null)
    {
        Assistants = Options(connected);
        _selected = Preferred(Assistants, lastAssistant);
        McpUrl = mcpUrl;
        // A prompt passed in replaces the bare board prefix, so the caller can open the sheet with
        // a full request, such as a SplitPrompt text, already filled.
        _request = prompt ?? Prompt(boardName);
        // A null or empty board name gives the single all-boards preset. Any non-empty name gives
        // the three presets for that board.
        Presets = boardName is { Length: > 0 }
            ?
            [
                new(T("Resumo da semana"), SummaryPrompt(boardName)),
                new(T("O que está atrasado"), LatePrompt(boardName)),
                new(T("Planejar a semana"), PlanPrompt(boardName))
            ]
            : [new AssistantPreset(T("Resumo de todos os quadros"), SummaryPrompt(null))];
    }

    public override string Title => T("Assistentes de IA");

    public IReadOnlyList<AssistantOption> Assistants { get; }

    public bool HasAssistants => Assistants.Count > 0;
    public bool HasNoAssistants => !HasAssistants;

    /// <summary>Endereço do servidor MCP do Raltalix.</summary>
    public string McpUrl { get; }

    /// <summary>
    /// Changing the selection re-evaluates CanOpen for OpenCommand and refreshes
    /// CannotOpenSelected, so the button and the warning follow the picked option.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    [NotifyPropertyChangedFor(nameof(CannotOpenSelected))]
    private AssistantOption? _selected;

    [ObservableProperty] private string _request;

    /// <summary>Mensagem para o utilizador quando não foi possível abrir o assistente.</summary>
    [ObservableProperty] private string? _message;

    /// <summary>Se o assistente escolhido não pode ser aberto pelo Raltalix.</summary>
    public bool CannotOpenSelected => Selected?.CanOpen == false;

    /// <summary>Pedidos prontos: para o quadro indicado ou, sem quadro, para todos os quadros.</summary>
    public IReadOnlyList<AssistantPreset> Presets { get; }

    [RelayCommand]
    private void UsePreset(AssistantPreset preset) => Request = preset.Prompt;

    /// <summary>Paleta pronta como ponto de partida; o utilizador edita à vontade.</summary>
    public static string SummaryPrompt(string? boardName) => Prompt(boardName)
        + T("faça um resumo da semana: o que foi concluído, o que mudou de coluna, o que está atrasado ou parado há mais de uma semana e quem está com mais tarefas abertas. Termine com 3 sugestões do que priorizar.");

    /// <summary>Atrasos — a paleta de dia a dia: para acompanhar sem tocar em nada.</summary>
    public static string LatePrompt(string? boardName) => Prompt(boardName)
        + T("liste as tarefas atrasadas e as que vencem nos próximos 3 dias, com o responsável de cada uma, e sugira novos prazos realistas para as atrasadas. Não mude nada sem eu confirmar.");

    /// <summary>Planejamento da semana — propõe, confirma, aplica.</summary>
    public static string PlanPrompt(string? boardName) => Prompt(boardName)
        + T("monte um plano para esta semana com as tarefas abertas: o que fazer em cada dia, pela prioridade e pelo prazo. Não mude nada sem eu confirmar.");

    /// <summary>Quebra de tarefa — o assistente lista as subtarefas;
    /// só depois de o utilizador confirmar é que cria cada uma como subtarefa dela.</summary>
    public static string SplitPrompt(string? boardName, string taskTitle, Guid taskId) => Prompt(boardName)
        + T("divida a tarefa \"{0}\" (id {1}) em subtarefas pequenas e concretas. Mostre a lista primeiro e, quando eu confirmar, crie cada uma como subtarefa dela.", taskTitle, taskId);

    /// <summary>Assistentes conectados, sem nomes vazios nem repetidos.</summary>
    public static IReadOnlyList<AssistantOption> Options(IEnumerable<ConnectedAppInfo> connected) =>
        connected.Select(a => a.Name)
                 .Where(n => n.Length > 0)
                 .Distinct(StringComparer.OrdinalIgnoreCase)
                 .Select(AssistantOption.From)
                 .ToList();

    /// <summary>O assistente que abre selecionado: o da última vez se ainda estiver conectado;
    /// senão o primeiro que o Raltalix consegue abrir; senão o primeiro da lista.</summary>
    public static AssistantOption? Preferred(IReadOnlyList<AssistantOption> options, string? lastAssistant) =>
        options.FirstOrDefault(o => string.Equals(o.Name, lastAssistant, StringComparison.OrdinalIgnoreCase))
        ?? options.FirstOrDefault(o => o.CanOpen)
        ?? options.FirstOrDefault();

    /// <summary>
    /// Shared opening of every prompt. Null and empty board names both produce the generic form
    /// without a quoted board.
    /// </summary>
    public static string Prompt(string? boardName) =>
        boardName is { Length: > 0 }
            ? T("Raltalix, no quadro \"{0}\": ", boardName)
            : T("Raltalix, ");

    /// <summary>Abre um endereço no navegador.</summary>
    public Func<Uri, Task>? OpenUrl { get; set; }

    /// <summary>
    /// A null selection counts as not openable, so the command stays disabled when the list is
    /// empty.
    /// </summary>
    private bool CanOpen() => Selected?.CanOpen == true;

    [RelayCommand(CanExecute = nameof(CanOpen))]
    private async Task OpenAsync()
    {
        // Request is trimmed before the link is built. If no link results, nothing is saved and
        // the sheet stays open. Passing this check also means Selected is non-null for the rest of
        // the method.
        if (Selected?.Link(Request.Trim()) is not { } link) return;

        // O último assistente fica guardado para a próxima vez.
        var settings = ClientSettings.Load();
        // The name is saved before anything is opened, so it is remembered even when opening then
        // fails.
        settings.LastAssistant = Selected.Name;
        settings.Save();

        // The app route runs only when the option has an Android package and the platform provides
        // OpenInApp. If that call returns false, control falls through to the browser.
        try
        {
            // Num telemóvel o assistente costuma estar instalado — abre-se a app dele.
            if (Selected.AndroidPackage is { } package
                && AppPlatform.OpenInApp is { } openInApp
                && await openInApp(link, package))
            {
                Close();
                return;
            }

            // When OpenUrl is not set, nothing is opened, but the sheet still closes.
            if (OpenUrl is { } open) await open(link);
            Close();
        }
        catch (Exception ex)
        {
            // An exception from either route is logged and shown through Message. The sheet stays
            // open so another attempt is possible.
            ErrorLog.Write("Abrir assistente", ex);
            Message = T("Não foi possível abrir o assistente.");
        }
    }
}
