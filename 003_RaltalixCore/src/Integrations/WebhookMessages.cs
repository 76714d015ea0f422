/*
 * Turns a board event into a short Portuguese notice and wraps it in the JSON body each chat
 * platform expects. Text picks a localized template for the event, fills in the actor, task and
 * detail, and appends the board name. Body then places a payload's text into the shape Slack,
 * Discord or Teams reads, or serializes the whole payload for any other kind.
 */
namespace Raltalix.Core.Integrations;

using System.Text.Json.Nodes;
using Raltalix.Core.Api;
using Raltalix.Core.Localization;

// Redação dos avisos (painéis/manter/webhooks.md): em português e curtos; o corpo
// do JSON de cada formato da plataforma.
public static class WebhookMessages
{
    /// <summary>
    /// What detail holds depends on the event: the target column, the comment text, a date summary,
    /// a person or item name. For TaskRenamed the template prints {2} before {1}, so detail is the
    /// earlier title and task is the new one.
    /// </summary>
    public static string Text(WebhookEvent ev, string? actor, string task, string board, string? detail)
    {
        // A missing actor is reported with the localized word for "someone" rather than left
        // blank.
        var who = actor ?? L.T("Alguém");
        // Most arms assume detail is present. AssigneeChanged is the only one that checks it: null
        // means the task was left without an assignee. Any event not listed falls to the last arm,
        // which reads detail as a field name.
        var what = ev switch
        {
            WebhookEvent.TaskCreated => L.T("{0} criou \"{1}\"", who, task),
            WebhookEvent.TaskMoved => L.T("{0} moveu \"{1}\" para {2}", who, task, detail!),
            WebhookEvent.TaskCompleted => L.T("{0} concluiu \"{1}\"", who, task),
            WebhookEvent.TaskCommented => L.T("{0} comentou em \"{1}\": {2}", who, task, detail!),
            WebhookEvent.TaskReopened => L.T("{0} reabriu \"{1}\"", who, task),
            WebhookEvent.TaskArchived => L.T("{0} arquivou \"{1}\"", who, task),
            WebhookEvent.TaskRestored => L.T("{0} restaurou \"{1}\" do arquivo", who, task),
            WebhookEvent.TaskDeleted => L.T("{0} apagou \"{1}\"", who, task),
            WebhookEvent.TaskRenamed => L.T("{0} renomeou \"{2}\" para \"{1}\"", who, task, detail!),
            WebhookEvent.DatesChanged => L.T("{0} mudou as datas de \"{1}\": {2}", who, task, detail!),
            WebhookEvent.PriorityChanged => L.T("{0} mudou a prioridade de \"{1}\" para {2}", who, task, detail!),
            WebhookEvent.LabelsChanged => L.T("{0} mudou as labels de \"{1}\"", who, task),
            WebhookEvent.FieldValuesChanged => L.T("{0} alterou {2} em \"{1}\"", who, task, detail!),
            WebhookEvent.PersonAdded => L.T("{0} incluiu {2} em \"{1}\"", who, task, detail!),
            WebhookEvent.AssigneeChanged => detail is null
                ? L.T("{0} deixou \"{1}\" sem responsável", who, task)
                : L.T("{0} passou \"{1}\" para {2}", who, task, detail),
            WebhookEvent.BoardPersonAdded => L.T("{0} incluiu {1} no quadro", who, detail!),
            WebhookEvent.SubtaskAdded => L.T("{0} criou a subtarefa \"{2}\" em \"{1}\"", who, task, detail!),
            WebhookEvent.DependencyAdded => L.T("{0} marcou que \"{1}\" depende de \"{2}\"", who, task, detail!),
            WebhookEvent.ChecklistItemAdded => L.T("{0} adicionou \"{2}\" ao checklist de \"{1}\"", who, task, detail!),
            WebhookEvent.ChecklistItemDone => L.T("{0} marcou \"{2}\" no checklist de \"{1}\"", who, task, detail!),
            WebhookEvent.AttachmentAdded => L.T("{0} anexou {2} em \"{1}\"", who, task, detail!),
            WebhookEvent.ColumnAdded => L.T("{0} criou a coluna {1}", who, detail!),
            WebhookEvent.LabelAdded => L.T("{0} criou a label {1}", who, detail!),
            WebhookEvent.FieldAdded => L.T("{0} criou o campo {1}", who, detail!),
            _ => L.T("{0} alterou o campo {1}", who, detail!),
        };
        // With the template as written, a null actor, TaskCreated, task "Relatório" and board
        // "Vendas" give: Alguém criou "Relatório" (Vendas).
        return what + " (" + board + ")";
    }

    /// <summary>
    /// Slack reads "text" and Discord reads "content". Teams gets an adaptive card whose second,
    /// smaller line repeats the board name. Any other kind receives the full payload, serialized
    /// with the API's JSON options.
    /// </summary>
    public static string Body(WebhookKind kind, WebhookPayload payload) => kind switch
    {
        WebhookKind.Slack => new JsonObject { ["text"] = payload.Text }.ToJsonString(),
        WebhookKind.Discord => new JsonObject { ["content"] = payload.Text }.ToJsonString(),
        // Cartão adaptativo, que o Teams aceita em mensagens de webhook (o texto
        // vai no corpo).
        WebhookKind.Teams => new JsonObject
        {
            ["type"] = "message",
            ["attachments"] = new JsonArray(new JsonObject
            {
                ["contentType"] = "application/vnd.microsoft.card.adaptive",
                ["content"] = new JsonObject
                {
                    ["$schema"] = "http://adaptivecards.io/schemas/adaptive-card.json",
                    ["type"] = "AdaptiveCard",
                    ["version"] = "1.4",
                    ["body"] = new JsonArray(
                        new JsonObject { ["type"] = "TextBlock", ["text"] = payload.Text, ["wrap"] = true },
                        new JsonObject { ["type"] = "TextBlock", ["text"] = "Raltalix · " + payload.Board, ["isSubtle"] = true, ["size"] = "Small" }),
                },
            }),
        }.ToJsonString(),
        _ => System.Text.Json.JsonSerializer.Serialize(payload, ApiJson.Options),
    };
}
