/*
 * Stand-in for the app's API server: a plain operations panel over the stand-in's own store. Its
 * operator is the account whose e-mail the setting --operator gives, or, without it, the first
 * account registered on the stand-in; everyone else gets no sections (so the app shows no panel)
 * and 403 on the screens and actions. Screens: "visao" (counts of accounts, companies, boards,
 * tasks and webhooks, new accounts per week, the latest feedback), "contas" (the accounts, with a
 * search) and "contas/{id}" (one account, with the one action the panel offers: ending its
 * sessions). Nothing here touches a plan.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public static class Ops
{
    private const string EndSessions = "encerrar-sessoes";

    public static void MapOps(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("ops", (Store store, IConfiguration configuration, ICurrentUserContext current) =>
        {
            lock (store.Gate)
                return new OpsSectionsResponse(IsOperator(store, configuration, current.UserId)
                    ? [new OpsSectionInfo("visao", L.T("Visão geral")), new OpsSectionInfo("contas", L.T("Contas"))]
                    : []);
        });

        v1.MapGet("ops/screens/{**path}", (string path, HttpRequest request, Store store, IConfiguration configuration,
            ICurrentUserContext current, IClock clock) =>
        {
            lock (store.Gate)
            {
                RequireOperator(store, configuration, current.UserId);
                var segments = path.Split('/');
                return segments switch
                {
                    ["visao"] => Overview(store, clock),
                    ["contas"] => Accounts(store, request.Query["q"].ToString().Trim()),
                    ["contas", var id] when Guid.TryParse(id, out var userId) && store.User(userId) is { } user => Account(store, user),
                    _ => throw new NotFoundException(L.T("Não encontrado.")),
                };
            }
        });

        v1.MapPost("ops/actions/{action}/{**path}", (string action, string path, OpsActionRequest body, Store store,
            IConfiguration configuration, ICurrentUserContext current) =>
        {
            lock (store.Gate)
            {
                RequireOperator(store, configuration, current.UserId);
                if (action != EndSessions || path.Split('/') is not ["contas", var id] || !Guid.TryParse(id, out var userId)
                    || store.User(userId) is not { } user)
                    throw new NotFoundException(L.T("Não encontrado."));
                store.SignOut(user.Id);
                return new OpsActionResponse(L.T("As sessões de {0} foram encerradas.", user.Name));
            }
        });
    }

    public static bool IsOperator(Store store, IConfiguration configuration, Guid userId) =>
        configuration["operator"] is { Length: > 0 } email
            ? string.Equals(store.User(userId)?.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)
            : store.Users.FirstOrDefault()?.Id == userId;

    private static void RequireOperator(Store store, IConfiguration configuration, Guid userId)
    {
        if (!IsOperator(store, configuration, userId))
            throw new UnauthorizedAccessException(L.T("Você não tem permissão para isso."));
    }

    private static OpsScreen Overview(Store store, IClock clock)
    {
        var boards = store.Boards.Where(b => b.DeletedAt is null && store.User(b.OwnerUserId) is not null).ToList();
        var tasks = store.Tasks.Where(t => t.DeletedAt is null).ToList();
        var stats = new List<OpsStat>
        {
            new(L.T("Contas"), store.Users.Count.ToString()),
            new(L.T("Empresas"), store.Tenants.Values.Count(t => t.Kind == TenantKind.Organization).ToString()),
            new(L.T("Quadros"), boards.Count.ToString()),
            new(L.T("Tarefas abertas"), tasks.Count(t => t.CompletedAt is null).ToString()),
            new(L.T("Tarefas concluídas"), tasks.Count(t => t.CompletedAt is not null).ToString()),
            new(L.T("Webhooks"), store.Webhooks.Count.ToString(), L.T("{0} com erro", store.Webhooks.Count(w => w.LastError is not null))),
        };
        var thisMonday = clock.Today.AddDays(-(((int)clock.Today.DayOfWeek + 6) % 7));
        var weeks = Enumerable.Range(0, 8).Select(w => thisMonday.AddDays(-7 * (7 - w))).ToList();
        var bars = weeks.Select(monday =>
        {
            var count = store.Users.Count(u => DateOnly.FromDateTime(u.CreatedAt) >= monday && DateOnly.FromDateTime(u.CreatedAt) < monday.AddDays(7));
            return new OpsBar(count, L.T("{0}: {1} contas", monday.ToString("yyyy-MM-dd"), count));
        }).ToList();
        var feedback = store.Feedback.OrderByDescending(f => f.CreatedAt).Take(10)
            .Select(f => new OpsRow([
                new OpsCell(f.Feedback.Kind.ToString()),
                new OpsCell(f.Feedback.Message),
                new OpsCell(store.User(f.UserId)?.Email ?? string.Empty),
                new OpsCell(f.CreatedAt.ToString("yyyy-MM-dd HH:mm")),
            ], store.User(f.UserId) is not null ? $"contas/{f.UserId}" : null))
            .ToList();
        return new OpsScreen("visao", L.T("Visão geral"), L.T("Números deste servidor de teste."), [], null!,
        [
            new OpsBlock { Kind = OpsBlockKind.Stats, Stats = stats },
            new OpsBlock { Kind = OpsBlockKind.Bars, Title = L.T("Contas novas por semana"), Bars = bars,
                AxisStart = weeks[0].ToString("yyyy-MM-dd"), AxisEnd = weeks[^1].ToString("yyyy-MM-dd") },
            new OpsBlock { Kind = OpsBlockKind.Table, Title = L.T("Feedback recente"), Empty = L.T("Nenhum feedback ainda."),
                Columns = [new(L.T("Tipo")), new(L.T("Mensagem")), new(L.T("Conta")), new(L.T("Quando"))], Rows = feedback },
        ]);
    }

    private static OpsScreen Accounts(Store store, string search)
    {
        var rows = store.Users
            .Where(u => search.Length == 0 || u.Name.Contains(search, StringComparison.CurrentCultureIgnoreCase)
                || u.Email.Contains(search, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(u => u.CreatedAt)
            .Select(u => new OpsRow([
                new OpsCell(u.Name),
                new OpsCell(u.Email),
                new OpsCell(store.Boards.Count(b => b.OwnerUserId == u.Id && b.DeletedAt is null).ToString()),
                new OpsCell(store.Tasks.Count(t => t.OwnerUserId == u.Id && t.DeletedAt is null).ToString()),
                new OpsCell(u.CreatedAt.ToString("yyyy-MM-dd")),
            ], $"contas/{u.Id}"))
            .ToList();
        return new OpsScreen("contas", L.T("Contas"), L.T("Contas encontradas: {0}", rows.Count), [],
            new OpsSearch("q", search, L.T("Nome ou e-mail")),
            [
                new OpsBlock { Kind = OpsBlockKind.Table, Empty = L.T("Nenhuma conta encontrada."), Rows = rows,
                    Columns = [new(L.T("Nome")), new(L.T("E-mail")), new(L.T("Quadros"), true), new(L.T("Tarefas"), true), new(L.T("Criada em"))] },
            ]);
    }

    private static OpsScreen Account(Store store, User user)
    {
        var tenant = store.Tenants.GetValueOrDefault(user.TenantId);
        var plan = store.Plans.GetValueOrDefault(user.TenantId)?.Kind ?? PlanKind.Free;
        var details = new List<OpsDetail>
        {
            new(L.T("E-mail"), user.Email),
            new(L.T("Espaço"), tenant?.Name ?? string.Empty, tenant?.Kind == TenantKind.Organization ? L.T("Empresa") : L.T("Pessoal")),
            new(L.T("Plano"), plan.ToString()),
            new(L.T("Entra com"), user.SsoProvider ?? L.T("Senha")),
            new(L.T("Quadros"), store.Boards.Count(b => b.OwnerUserId == user.Id && b.DeletedAt is null).ToString()),
            new(L.T("Tarefas"), store.Tasks.Count(t => t.OwnerUserId == user.Id && t.DeletedAt is null).ToString()),
            new(L.T("Sessões ativas"), store.RefreshTokens.Values.Count(id => id == user.Id).ToString()),
            new(L.T("Criada em"), user.CreatedAt.ToString("yyyy-MM-dd HH:mm")),
        };
        return new OpsScreen($"contas/{user.Id}", user.Name, user.Email, [], null!,
            [
                new OpsBlock { Kind = OpsBlockKind.Details, Details = details },
                new OpsBlock
                {
                    Kind = OpsBlockKind.Actions,
                    Actions = [new OpsAction(EndSessions, L.T("Encerrar sessões"), L.T("Sai de todos os aparelhos em que a conta está conectada."),
                        OpsTone.Down, L.T("Encerrar todas as sessões de {0}?", user.Name))],
                },
            ],
            Back: "contas");
    }
}
