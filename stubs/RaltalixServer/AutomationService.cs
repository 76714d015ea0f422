/*
 * Stand-in for the app's API server: a board's automations, as IAutomationService describes them.
 * Adding one needs a plan with automations (PlanService; the free plan has none, so it is refused
 * with 402), and the column, label or person it names must be the board's. The rule is kept with
 * its Description in words, as the board shows it. AutomationRunner runs the enabled rules as
 * tasks change (see TaskService).
 */
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

public sealed class AutomationService(IAutomationRepository automations, PlanService plans, Store store) : IAutomationService
{
    public Task<List<BoardAutomation>> GetAsync(Guid boardId) => automations.GetByBoardAsync(boardId);

    public async Task<BoardAutomation> AddAsync(Guid boardId, AutomationRequest request)
    {
        await automations.GetByBoardAsync(boardId);
        await plans.RequireAutomationsAsync(boardId);
        var rule = new BoardAutomation
        {
            BoardId = boardId,
            Trigger = request.Trigger,
            Anchor = request.TriggerColumnId,
            Action = request.Action,
            TargetColumn = request.ActionColumnId,
            TargetLabel = request.ActionLabelId,
            TargetPriority = request.ActionPriority,
            TargetUserId = request.ActionUserId,
            Value = request.ActionDays,
            Description = Describe(boardId, request),
        };
        await automations.AddAsync(rule);
        return rule;
    }

    public Task SetEnabledAsync(Guid automationId, bool enabled) => automations.SetEnabledAsync(automationId, enabled);

    public Task DeleteAsync(Guid automationId) => automations.DeleteAsync(automationId);

    /// <summary>The rule in words, after checking that what it names is on the board.</summary>
    private string Describe(Guid boardId, AutomationRequest request)
    {
        lock (store.Gate)
        {
            string Column(Guid? id) => store.Columns.FirstOrDefault(c => c.Id == id && c.BoardId == boardId && c.ArchivedAt is null)?.Name
                ?? throw new DomainException(L.T("Escolha a coluna."));
            int Days(int? days) => days is >= 0 ? days.Value : throw new DomainException(L.T("Informe o número de dias."));

            var when = request.Trigger switch
            {
                AutomationTrigger.MovedToColumn => L.T("Quando uma tarefa entrar em {0}", Column(request.TriggerColumnId)),
                AutomationTrigger.Completed => L.T("Quando uma tarefa for concluída"),
                AutomationTrigger.DuePassed => L.T("Quando o prazo de uma tarefa passar"),
                _ => L.T("Quando uma tarefa for criada"),
            };
            var what = request.Action switch
            {
                AutomationAction.MoveToColumn => L.T("mover para {0}", Column(request.ActionColumnId)),
                AutomationAction.AddLabel => L.T("adicionar a etiqueta {0}",
                    store.Labels.FirstOrDefault(l => l.Id == request.ActionLabelId && l.BoardId == boardId)?.Name
                        ?? throw new DomainException(L.T("Escolha a etiqueta."))),
                AutomationAction.SetPriority => L.T("mudar a prioridade para {0}", request.ActionPriority switch
                {
                    TaskPriority.High => L.T("Alta"),
                    TaskPriority.Medium => L.T("Média"),
                    TaskPriority.Low => L.T("Baixa"),
                    _ => throw new DomainException(L.T("Escolha a prioridade.")),
                }),
                AutomationAction.AddPerson => L.T("incluir {0}",
                    store.BoardPeople(store.Boards.First(b => b.Id == boardId)).FirstOrDefault(p => p.UserId == request.ActionUserId)?.Name
                        ?? throw new DomainException(L.T("Escolha a pessoa."))),
                AutomationAction.SetDueInDays => Days(request.ActionDays) == 1
                    ? L.T("definir o prazo para amanhã")
                    : L.T("definir o prazo para daqui a {0} dias", Days(request.ActionDays)),
                AutomationAction.ArchiveAfterDays => L.T("arquivar depois de {0} dias em {1}", Days(request.ActionDays), Column(request.TriggerColumnId)),
                _ => L.T("arquivar"),
            };
            return L.T("{0}, {1}", when, what);
        }
    }
}
