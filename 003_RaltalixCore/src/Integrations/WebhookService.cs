namespace Raltalix.Core.Integrations;

using System.Net;
using System.Net.Sockets;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;

// Avisos do quadro para chats (webhooks.md). Todos os nomes incluídos nos
// avisos passam por aqui como texto puro: o transporte escapa o que for preciso.
public class WebhookService(
    IWebhookRepository webhooks,
    IBoardRepository boards,
    WebhookUrlPolicy policy,
    PlanService plans) : IWebhookService
{
    public const int MaxPerBoard = 10;

    public async Task<List<BoardWebhook>> GetAsync(Guid boardId)
    {
        await RequireOwnerAsync(boardId);
        return await webhooks.GetByBoardAsync(boardId);
    }

    public async Task<BoardWebhook> AddAsync(Guid boardId, WebhookRequest request)
    {
        await RequireOwnerAsync(boardId);
        await plans.RequireIntegrationsAsync(boardId);
        var url = policy.Validate(request.Url);
        var events = request.Events.Distinct().ToList();
        if (events.Count == 0)
            throw new DomainException(L.T("Escolha pelo menos um aviso."));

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

    public Task SetEnabledAsync(Guid webhookId, bool enabled) =>
        webhooks.SetEnabledAsync(webhookId, enabled);

    public Task SetEventsAsync(Guid webhookId, List<WebhookEvent> events)
    {
        var distinct = events.Distinct().ToList();
        if (distinct.Count == 0)
            throw new DomainException(L.T("Escolha pelo menos um aviso."));
        return webhooks.SetEventsAsync(webhookId, distinct);
    }

    public Task DeleteAsync(Guid webhookId) => webhooks.DeleteAsync(webhookId);

    public Task TestAsync(Guid webhookId) => webhooks.EnqueueTestAsync(webhookId);

    private async Task RequireOwnerAsync(Guid boardId)
    {
        // O dono do quadro, não o dono do plano: num quadro compartilhado o editor
        // não pode instalar sozinho um bot num canal onde não está (webhooks.md).
        var board = await boards.GetByIdAsync(boardId)
            ?? throw new DomainException(L.T("Quadro não encontrado."));
        if (board.Access != Models.AccessLevel.Owner)
            throw new UnauthorizedAccessException(L.T("Só o dono do quadro configura as integrações."));
    }
}

// O que fica de fora: loopback, a rede interna (privada, link-local) e nomes que
// apontam pra elas, a não ser que http esteja liberado, o que evita que o webhook
// seja usado como ponteiro contra serviços da própria máquina ou da rede dela.
public class WebhookUrlPolicy(bool allowHttp)
{
    public string Validate(string? url)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            throw new DomainException(L.T("Informe o endereço (URL) do webhook."));
        if (uri.Scheme != Uri.UriSchemeHttps && !(allowHttp && uri.Scheme == Uri.UriSchemeHttp))
            throw new DomainException("O endereço do webhook precisa começar com https://.");
        if (uri.IsLoopback || uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || !allowHttp && IsInternal(uri))
            if (!allowHttp)
                throw new DomainException(L.T("Esse endereço não é acessível de fora."));
        return uri.ToString();
    }

    private static bool IsInternal(Uri uri)
    {
        IPAddress[] addresses;
        try { addresses = IPAddress.TryParse(uri.DnsSafeHost, out var ip) ? [ip] : Dns.GetHostAddresses(uri.DnsSafeHost); }
        catch (SocketException) { return false; }
        return addresses.Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).Any(a =>
            IPAddress.IsLoopback(a) || a.IsIPv6LinkLocal || a.IsIPv6SiteLocal || a.IsIPv6UniqueLocal
            || a.Equals(IPAddress.IPv6Any)
            || a.AddressFamily == AddressFamily.InterNetwork && a.GetAddressBytes() is var b
               && (b[0] is 0 or 10 || b[0] == 172 && b[1] is >= 16 and < 32 || b[0] == 192 && b[1] == 168 || b[0] == 169 && b[1] == 254));
    }
}

// O plano entra aqui na borda (o mesmo padrão dos avisos por e-mail), não nos
// operadores: a promoção, o arquivamento e a exclusão publicam avisos que o
// repositório não sabe distinguir de uma movimentação normal.
public sealed class PlanAwareWebhookOutbox(
    IWebhookOutbox inner,
    PlanService plans) : IWebhookOutbox
{
    public async Task PublishAsync(Guid taskId, WebhookEvent ev, string? detail = null)
    {
        if (await plans.TaskUnlockedAsync(taskId))
            await inner.PublishAsync(taskId, ev, detail);
    }

    public async Task PublishBoardAsync(Guid boardId, WebhookEvent ev, string? detail = null)
    {
        if (await plans.BoardUnlockedAsync(boardId))
            await inner.PublishBoardAsync(boardId, ev, detail);
    }
}
