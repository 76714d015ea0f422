/*
 * Builds the text and HTTP bodies of board webhook notifications, and manages a board's webhook
 * registrations. WebhookMessages.Text produces the human sentence that fills WebhookPayload.Text.
 * Body then shapes the payload for Slack, Discord or Teams, or serializes the whole record for the
 * generic kind. WebhookService checks that the caller owns the board before listing or adding
 * hooks. Adding also requires the plan to allow integrations, a URL accepted by WebhookUrlPolicy,
 * at least one event and room under MaxPerBoard.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;

namespace Raltalix.Core.Integrations;

/// <summary>O que o webhook anuncia. <c>Text</c> é o resumo em linguagem de gente; o resto é pra quem
/// quer filtrar ou registrar.</summary>
public record WebhookPayload(string Event, string Text, Guid BoardId, string Board,
    Guid TaskId, string Task, string? Actor, string? Detail, DateTime OccurredAt);

public static class WebhookMessages
{
    /// <summary>A frase da notificação. "João (Pessoal)" — sempre termina apontando o quadro.</summary>
    public static string Text(WebhookEvent ev, string? actor, string task, string board, string? detail)
    {
        // A null actor falls back to the localized "Alguém", so the sentence always has a subject.
        var who = actor ?? L.T("Alguém");
        // Any event not listed here, including comments, uses the comment template. For moves and
        // comments a null detail becomes an empty string in the third slot.
        var what = ev switch
        {
            WebhookEvent.TaskCreated => L.T("{0} criou \"{1}\"", who, task),
            WebhookEvent.TaskMoved => L.T("{0} moveu \"{1}\" para {2}", who, task, detail ?? ""),
            WebhookEvent.TaskCompleted => L.T("{0} concluiu \"{1}\"", who, task),
            _ => L.T("{0} comentou em \"{1}\": {2}", who, task, detail ?? ""),
        };
        // For example, actor "Ana", task "X" and board "Pessoal" on TaskCreated give: Ana criou
        // "X" (Pessoal).
        return $"{what} ({board})";
    }

    /// <summary>Corpo pronto pro formato do serviço. Slack e Discord recebem texto puro, cada um no seu
    /// campo; Teams, um card adaptativo. O hook genérico recebe tudo.</summary>
    public static string Body(WebhookKind kind, WebhookPayload payload) => kind switch
    {
        WebhookKind.Slack => new JsonObject { ["text"] = payload.Text }.ToJsonString(),
        WebhookKind.Discord => new JsonObject { ["content"] = payload.Text }.ToJsonString(),
        // Teams pede card adaptativo — a mensagem com texto solto é rejeitada.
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
        _ => JsonSerializer.Serialize(payload, ApiJson.Options),
    };
}

/// <summary>Gerencia os webhooks do quadro. Só o dono mexe.</summary>
public class WebhookService(IWebhookRepository webhooks, IBoardRepository boards, WebhookUrlPolicy policy, PlanService plans) : IWebhookService
{
    /// <summary>
    /// AddAsync compares this against the count returned by GetByBoardAsync.
    /// </summary>
    public const int MaxPerBoard = 10;

    public async Task<List<BoardWebhook>> GetAsync(Guid boardId)
    {
        await RequireOwnerAsync(boardId);
        return await webhooks.GetByBoardAsync(boardId);
    }

    public async Task<BoardWebhook> AddAsync(Guid boardId, WebhookRequest request)
    {
        await RequireOwnerAsync(boardId);
        // Ownership and plan checks run before URL validation, which may resolve the host through
        // DNS.
        await plans.RequireIntegrationsAsync(boardId);
        // The normalized URI string returned by Validate is stored, not the raw input.
        var url = policy.Validate(request.Url);
        // Duplicate events collapse, so [Created, Created, Moved] becomes [Created, Moved]. A list
        // that is empty after this is rejected.
        var events = request.Events.Distinct().ToList();
        if (events.Count == 0)
            throw new DomainException(L.T("Escolha pelo menos um aviso."));
        // The check runs before the insert. A board with 10 hooks refuses an 11th.
        if ((await webhooks.GetByBoardAsync(boardId)).Count >= MaxPerBoard)
            throw new DomainException(L.T("O quadro já tem {0} integrações.", MaxPerBoard));

        var webhook = new BoardWebhook
        {
            Id = Guid.NewGuid(),
            BoardId = boardId,
            Kind = request.Kind,
            Url = url,
            Events = events,
            CreatedAt = DateTime.UtcNow,
        };
        await webhooks.AddAsync(webhook);
        return webhook;
    }

    /// <summary>
    /// These three act on the webhook id alone and do not call RequireOwnerAsync.
    /// </summary>
    public Task SetEnabledAsync(Guid webhookId, bool enabled) => webhooks.SetEnabledAsync(webhookId, enabled);
    public Task DeleteAsync(Guid webhookId) => webhooks.DeleteAsync(webhookId);
    public Task TestAsync(Guid webhookId) => webhooks.EnqueueTestAsync(webhookId);

    private async Task RequireOwnerAsync(Guid boardId)
    {
        // A missing board raises DomainException, while a board the caller doesn't own raises
        // UnauthorizedAccessException, so callers can tell the two apart.
        var board = await boards.GetByIdAsync(boardId) ?? throw new DomainException(L.T("Quadro não encontrado."));
        if (board.Access != BoardAccessLevel.Owner)
            throw new UnauthorizedAccessException(L.T("Só o dono do quadro configura as integrações."));
    }
}
