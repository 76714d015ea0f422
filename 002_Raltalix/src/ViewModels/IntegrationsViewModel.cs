/*
 * Manages a board's webhook integrations for the panel: loads the board's webhooks from
 * IWebhookService into Items, registers new ones from the Kind, Url and chosen event groups, and
 * lets each row be toggled, re-scoped, tested or deleted. Every change goes to the service first.
 * Most paths then reload the whole list, so rows always mirror stored state. The exception is
 * event edits, which patch the row in place. User-facing exceptions become ErrorMessage, and
 * success notes go to InfoMessage.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>
/// Painel de integrações do quadro: inscrever endereços de webhook (Slack, Teams, Discord ou um
/// JSON genérico) e escolher os eventos que cada um recebe.
/// </summary>
public partial class IntegrationsViewModel : SheetViewModel
{
    private readonly Guid boardId;
    private readonly IWebhookService webhooks;
    private readonly IDialogService dialogs;

    /// <summary>
    /// Items starts empty; nothing is fetched until LoadCommand runs.
    /// </summary>
    public IntegrationsViewModel(Guid boardId, IWebhookService webhooks, IDialogService dialogs)
    {
        this.boardId = boardId;
        this.webhooks = webhooks;
        this.dialogs = dialogs;
        Items = new ObservableCollection<WebhookItem>();
        // The registration form starts from groups built around TaskCreated and TaskCompleted.
        Groups = EventGroup.Build([WebhookEvent.TaskCreated, WebhookEvent.TaskCompleted]);
        // Defaults the form to the first choice, Slack.
        Kind = Kinds[0];
        Url = string.Empty;
    }

    public override string Title => L.T("Integrações");

    /// <summary>Tipos de inscrito possíveis.</summary>
    public static IReadOnlyList<Choice> Kinds =>
    [
        new("Slack", WebhookKind.Slack),
        new(L.T("Microsoft Teams"), WebhookKind.Teams),
        new("Discord", WebhookKind.Discord),
        new(L.T("Outro sistema (JSON)"), WebhookKind.Json),
    ];

    /// <summary>Nome legível do tipo.</summary>
    public static string KindName(WebhookKind kind) =>
        Kinds.First(k => k.As<WebhookKind>() == kind).Label;

    /// <summary>Nome legível do evento, com a primeira letra maiúscula.</summary>
    public static string EventName(WebhookEvent ev) => Capitalize(RawEventName(ev));

    /// <summary>
    /// Uppercases only the first character using the current culture, so "tarefa criada" becomes
    /// "Tarefa criada"; an empty string is returned unchanged instead of indexing past its end.
    /// </summary>
    private static string Capitalize(string text) => text.Length == 0
        ? text
        : char.ToUpper(text[0], System.Globalization.CultureInfo.CurrentCulture) + text[1..];

    /// <summary>
    /// Every event not listed falls to the last arm, so adding an enum member without its own arm
    /// silently gets that generic label.
    /// </summary>
    private static string RawEventName(WebhookEvent ev) => ev switch
    {
        WebhookEvent.TaskCreated => L.T("tarefa criada"),
        WebhookEvent.TaskMoved => L.T("mudou de coluna"),
        WebhookEvent.TaskCompleted => L.T("concluída"),
        WebhookEvent.TaskCommented => L.T("comentário"),
        WebhookEvent.TaskReopened => L.T("reaberta"),
        WebhookEvent.TaskArchived => L.T("arquivada"),
        WebhookEvent.TaskRestored => L.T("restaurada do arquivo"),
        WebhookEvent.TaskDeleted => L.T("apagada"),
        WebhookEvent.TaskRenamed => L.T("título alterado"),
        WebhookEvent.DatesChanged => L.T("prazo ou início alterado"),
        WebhookEvent.PriorityChanged => L.T("prioridade alterada"),
        WebhookEvent.LabelsChanged => L.T("labels alteradas"),
        WebhookEvent.FieldValuesChanged => L.T("valor de campo alterado"),
        WebhookEvent.PersonAdded => L.T("pessoa incluída na tarefa"),
        WebhookEvent.AssigneeChanged => L.T("responsável alterado"),
        WebhookEvent.BoardPersonAdded => L.T("pessoa incluída no quadro"),
        WebhookEvent.SubtaskAdded => L.T("subtarefa criada"),
        WebhookEvent.DependencyAdded => L.T("passou a depender de outra"),
        WebhookEvent.ChecklistItemAdded => L.T("item de checklist criado"),
        WebhookEvent.ChecklistItemDone => L.T("item de checklist marcado"),
        WebhookEvent.AttachmentAdded => L.T("anexo"),
        WebhookEvent.ColumnAdded => L.T("coluna nova"),
        WebhookEvent.LabelAdded => L.T("label nova"),
        WebhookEvent.FieldAdded => L.T("campo novo"),
        _ => L.T("campo ou opções alterados"),
    };

    /// <summary>
    /// The event checkboxes of the form and of each row's editor, section by section; every
    /// WebhookEvent appears in exactly one section.
    /// </summary>
    public static IReadOnlyList<(string Title, IReadOnlyList<WebhookEvent> Events)> EventGroups =>
    [
        (L.T("Tarefas"), [WebhookEvent.TaskCreated, WebhookEvent.TaskMoved, WebhookEvent.TaskCompleted,
            WebhookEvent.TaskReopened, WebhookEvent.TaskArchived, WebhookEvent.TaskRestored, WebhookEvent.TaskDeleted]),
        (L.T("Mudanças na tarefa"), [WebhookEvent.TaskRenamed, WebhookEvent.DatesChanged, WebhookEvent.PriorityChanged,
            WebhookEvent.LabelsChanged, WebhookEvent.FieldValuesChanged, WebhookEvent.PersonAdded, WebhookEvent.AssigneeChanged,
            WebhookEvent.SubtaskAdded, WebhookEvent.DependencyAdded]),
        (L.T("Comentários, checklist e anexos"), [WebhookEvent.TaskCommented, WebhookEvent.ChecklistItemAdded,
            WebhookEvent.ChecklistItemDone, WebhookEvent.AttachmentAdded]),
        (L.T("Quadro"), [WebhookEvent.BoardPersonAdded, WebhookEvent.ColumnAdded, WebhookEvent.LabelAdded,
            WebhookEvent.FieldAdded, WebhookEvent.FieldChanged]),
    ];

    public ObservableCollection<WebhookItem> Items { get; }
    /// <summary>
    /// Computed from Items and not observable by itself, so LoadAsync raises its change
    /// notification after refilling.
    /// </summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>Grupos de eventos do formulário de inscrição.</summary>
    public IReadOnlyList<EventGroup> Groups { get; }

    /// <summary>Dica de como achar o endereço no serviço escolhido.</summary>
    public string KindHelp => Kind.As<WebhookKind>() switch
    {
        WebhookKind.Slack => "No Slack: Apps → Incoming Webhooks → Adicionar ao canal. Copie o "
            + "\"Webhook URL\" (https://hooks.slack.com/…).",
        WebhookKind.Teams => L.T("No Teams: no canal, ⋯ → Fluxos de trabalho → \"Postar em um canal quando uma solicitação de webhook for recebida\". Copie o endereço gerado."),
        WebhookKind.Discord => L.T("No Discord: Configurações do canal → Integrações → Webhooks → Novo webhook → Copiar URL."),
        _ => L.T("O Raltalix envia um POST com JSON (evento, texto, quadro, tarefa, quem fez) para o endereço informado."),
    };

    /// <summary>
    /// Changing the chosen kind also notifies KindHelp, so the hint text follows the selection.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KindHelp))]
    private Choice _kind;

    [ObservableProperty] private string _url;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _infoMessage;

    [RelayCommand]
    private async Task LoadAsync()
    {
        var loaded = await webhooks.GetAsync(boardId);
        // The list is cleared and rebuilt rather than merged, so every WebhookItem is new after
        // each load and any open event editor closes.
        Items.Clear();
        foreach (var webhook in loaded)
            Items.Add(new WebhookItem(webhook, SetEnabledAsync));
        OnPropertyChanged(nameof(HasItems));
    }

    private async Task SetEnabledAsync(WebhookItem item, bool enabled)
    {
        // No reload follows, so the row keeps the user's toggle even if the call fails; only
        // ErrorMessage reports it.
        try { await webhooks.SetEnabledAsync(item.Webhook.Id, enabled); }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { ErrorMessage = ex.Message; }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // Clears both messages so a stale note from an earlier action does not sit beside the new
        // result.
        ErrorMessage = InfoMessage = null;
        try
        {
            // Sends the selected kind, the raw Url and only the chosen events; the created
            // webhook's Id feeds the immediate test.
            var created = await webhooks.AddAsync(boardId,
                new WebhookRequest(Kind.As<WebhookKind>(), Url, EventGroup.Chosen(Groups)));
            // Url is cleared and the list reloaded as soon as the add succeeds; a failing test then
            // only reports ErrorMessage, while a failing add keeps the form values for correction.
            Url = string.Empty;
            await LoadAsync();
            // Dá o ok na hora: envia o teste e avisa.
            await webhooks.TestAsync(created.Id);
            InfoMessage = L.T("Integração criada. Uma mensagem de teste foi enviada: confira no destino.");
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            ErrorMessage = ex.Message;
        }
    }

    [RelayCommand]
    private void EditEvents(WebhookItem item)
    {
        // Alterna o editor, recriado com os eventos atuais.
        item.EditGroups = EventGroup.Build(item.Webhook.Events);
        // Rebuilding the groups from the stored events each time discards unsaved ticks from an
        // earlier opening.
        item.IsEditing = !item.IsEditing;
    }

    [RelayCommand]
    private async Task SaveEventsAsync(WebhookItem item)
    {
        ErrorMessage = InfoMessage = null;
        // Read before the call so the same list is sent to the service and then copied into the
        // row.
        var events = EventGroup.Chosen(item.EditGroups);
        try
        {
            await webhooks.SetEventsAsync(item.Webhook.Id, events);
            // The local copy changes only after the service accepts it, so a failure leaves the
            // row showing the stored events with the editor still open.
            item.Webhook.Events = events;
            item.RefreshEvents();
            item.IsEditing = false;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { ErrorMessage = ex.Message; }
    }

    /// <summary>
    /// Envia uma mensagem de teste e, alguns segundos depois, recarrega a lista para mostrar o
    /// status da entrega.
    /// </summary>
    [RelayCommand]
    private async Task TestAsync(WebhookItem item)
    {
        try
        {
            await webhooks.TestAsync(item.Webhook.Id);
            InfoMessage = L.T("Mensagem de teste enviada. Se não chegar em alguns segundos, o status mostra o erro.");
            // Waits eight seconds before reloading so the delivery status from the test has time to
            // show up in the list.
            await Task.Delay(TimeSpan.FromSeconds(8));
            await LoadAsync();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { ErrorMessage = ex.Message; }
    }

    [RelayCommand]
    private async Task DeleteAsync(WebhookItem item)
    {
        // Returns without touching the service when the user declines; otherwise the webhook is
        // deleted and the list reloaded.
        if (!await DeleteConfirmation.ConfirmDeleteAsync(dialogs,
                L.T("Remover a integração com {0}?", item.Kind), L.T("Remover")))
            return;
        await webhooks.DeleteAsync(item.Webhook.Id);
        await LoadAsync();
    }
}
