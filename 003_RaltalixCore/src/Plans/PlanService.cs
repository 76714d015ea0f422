/*
 * Enforces plan limits per tenant. Each check finds the tenant from the current user, a task or a
 * board, asks the repository whether that tenant's plan is unlocked at the clock's current time,
 * and throws PlanLimitException with a localized message when a free tenant goes past a limit.
 * When limits are disabled, every check passes and every limit reads as null. Messages choose
 * between admin-managed wording, a purchase hint or neutral text, and the purchase hint depends on
 * PurchaseRules for the current async flow. Assistant actions are counted per UTC calendar month,
 * and the check compares the stored count, so it must run before the action is recorded.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Plans;

/// <summary>Uso do assistente de IA no mês. Limit null: sem limite para olhar.</summary>
public record AssistantUsage(int Used, int? Limit, DateTime ResetsAt);

public class PlanService(IPlanRepository plans, PlanLimits limits, ICurrentUserContext user, IClock clock)
{
    /// <summary>
    /// Builds the status for the current user's tenant. When the tenant is unlocked, the board and
    /// attachment caps are null and automations, integrations and new boards are allowed. Otherwise
    /// a new board is allowed only below FreeBoards: with FreeBoards 3 and 2 boards, one more is
    /// still allowed.
    /// </summary>
    public async Task<PlanStatus> CurrentAsync()
    {
        Guid tenant = await plans.TenantOfUserAsync(user.UserId);
        TenantPlan plan = await plans.GetAsync(tenant);
        // Disabled limits count as unlocked, so the status reports everything open while still
        // carrying the Enabled flag.
        bool unlocked = !limits.Enabled || plan.IsUnlocked(clock.UtcNow);
        return new PlanStatus(
            limits.Enabled,
            plan.Kind,
            unlocked,
            plan.PaidUntil,
            unlocked ? null : limits.FreeBoards,
            unlocked ? null : limits.FreeAttachmentBytes,
            unlocked,
            unlocked,
            unlocked || await plans.CountBoardsAsync(tenant) < limits.FreeBoards,
            ManagedByAdmin: await plans.IsManagedByAdminAsync(user.UserId),
            StorageUsed: await plans.StorageUsedAsync(tenant),
            StorageLimit: await StorageLimitAsync(tenant));
    }

    /// <summary>
    /// Espaço total do plano para este tenant: o grátis se não estiver liberado; liberado, o da equipe
    /// em organização e o pessoal nos demais.
    /// </summary>
    public async Task<long?> StorageLimitAsync(Guid tenantId)
    {
        // Null means no storage cap applies at all.
        if (!limits.Enabled)
            return null;
        // A tenant that is not unlocked gets the free quota whatever its kind.
        if (!await IsUnlockedAsync(tenantId))
            return limits.FreeStorageBytes;
        // The kind is read with a separate repository call, apart from the plan fetched by
        // IsUnlockedAsync.
        return await plans.KindAsync(tenantId) == TenantKind.Organization
            ? limits.TeamStorageBytes
            : limits.PersonalStorageBytes;
    }

    /// <summary>
    /// A task without a tenant, or a tenant with a null limit, lets the upload through.
    /// </summary>
    public async Task RequireStorageAsync(Guid taskId, long sizeBytes)
    {
        if (!limits.Enabled || await plans.TenantOfTaskAsync(taskId) is not { } tenant)
            return;
        if (await StorageLimitAsync(tenant) is not { } limit)
            return;
        long used = await plans.StorageUsedAsync(tenant);
        // Reaching the limit exactly is allowed: with a 100 MB limit and 60 MB used, a 40 MB file
        // fits and a 41 MB file throws.
        if (used + sizeBytes <= limit)
            return;
        var limitText = FormatSize(limit);
        var usedText = FormatSize(used);
        // The wording depends on who uploads: someone outside the owning tenant gets the owner
        // text, an admin-managed user gets the team text, a free tenant gets the purchase hint
        // unless hints are off, and everyone else gets the neutral text.
        var message = await plans.TenantOfUserAsync(user.UserId) != tenant
            ? L.T("O espaço de anexos de quem é dono desta tarefa acabou ({0} de {1}).", usedText, limitText)
            : await plans.IsManagedByAdminAsync(user.UserId)
            ? L.T("O espaço de anexos da equipe acabou ({0} de {1}). Apague anexos antigos ou fale com o administrador da equipe.",
                usedText, limitText)
            : !await IsUnlockedAsync(tenant) && PurchaseRules.MentionsPurchase
            ? L.T("O espaço de anexos do plano grátis acabou ({0} de {1}). Apague anexos antigos ou assine para ter mais espaço.",
                usedText, limitText)
            : L.T("O espaço de anexos acabou ({0} de {1}). Apague anexos antigos para enviar mais.", usedText, limitText);
        throw new PlanLimitException(message);
    }

    /// <summary>
    /// Checks only the current user's own tenant: with FreeBoards 3, the fourth board throws once 3
    /// exist.
    /// </summary>
    public async Task RequireNewBoardAsync()
    {
        if (!limits.Enabled)
            return;
        Guid tenant = await plans.TenantOfUserAsync(user.UserId);
        if (await IsUnlockedAsync(tenant))
            return;
        if (await plans.CountBoardsAsync(tenant) >= limits.FreeBoards)
        {
            int max = limits.FreeBoards;
            bool managed = await plans.IsManagedByAdminAsync(user.UserId);
            throw new PlanLimitException(BoardLimitMessage(max, managed));
        }
    }

    /// <summary>
    /// Uses singular text when the limit is one. The admin wording takes precedence over the
    /// purchase hint.
    /// </summary>
    public static string BoardLimitMessage(int boards, bool managedByAdmin = false) =>
        boards == 1
            ? managedByAdmin
                ? L.T("A equipe está no plano grátis, com um quadro. Para criar mais, fale com o administrador da equipe.")
                : PurchaseRules.MentionsPurchase
                    ? L.T("No plano grátis você tem um quadro. Assine para criar quantos quiser.")
                    : L.T("No plano grátis você tem um quadro.")
            : managedByAdmin
                ? L.T("A equipe está no plano grátis, com até {0} quadros. Para criar mais, fale com o administrador da equipe.", boards)
                : PurchaseRules.MentionsPurchase
                    ? L.T("No plano grátis você tem até {0} quadros. Assine para criar quantos quiser.", boards)
                    : L.T("No plano grátis você tem até {0} quadros.", boards);

    public async Task RequireAttachmentSizeAsync(Guid taskId, long sizeBytes)
    {
        // Files up to FreeAttachmentBytes skip the tenant lookup entirely.
        if (!limits.Enabled || sizeBytes <= limits.FreeAttachmentBytes)
            return;
        // Larger files throw only for a known tenant that is locked. A task with no tenant passes.
        if (await plans.TenantOfTaskAsync(taskId) is { } tenant && !await IsUnlockedAsync(tenant))
            throw new PlanLimitException(
                await plans.IsManagedByAdminAsync(user.UserId)
                    ? L.T("No plano grátis os anexos têm até {0}. Para enviar arquivos maiores, fale com o administrador da equipe.",
                        FormatSize(limits.FreeAttachmentBytes))
                : PurchaseRules.MentionsPurchase
                    ? L.T("No plano grátis os anexos têm até {0}. Assine para enviar arquivos maiores.",
                        FormatSize(limits.FreeAttachmentBytes))
                    : L.T("No plano grátis os anexos têm até {0}.", FormatSize(limits.FreeAttachmentBytes)));
    }

    /// <summary>Limite atual dos anexos da tarefa, sem alterar nada.</summary>
    public async Task<long?> AttachmentLimitAsync(Guid taskId) =>
        await TaskUnlockedAsync(taskId) ? null : limits.FreeAttachmentBytes;

    /// <summary>
    /// BoardUnlockedAsync treats a board without a tenant as locked, so this check throws for it
    /// while limits are enabled.
    /// </summary>
    public async Task RequireAutomationsAsync(Guid boardId)
    {
        if (!await BoardUnlockedAsync(boardId))
            throw new PlanLimitException(PurchaseRules.MentionsPurchase
                ? L.T("Automações fazem parte da assinatura.")
                : L.T("Automações não fazem parte do plano grátis."));
    }

    public async Task RequireIntegrationsAsync(Guid boardId)
    {
        if (!await BoardUnlockedAsync(boardId))
            throw new PlanLimitException(PurchaseRules.MentionsPurchase
                ? L.T("Integrações fazem parte da assinatura.")
                : L.T("Integrações não fazem parte do plano grátis."));
    }

    public async Task RequireCalendarFeedAsync()
    {
        if (limits.Enabled && !await IsUnlockedAsync(await plans.TenantOfUserAsync(user.UserId)))
            throw new PlanLimitException(PurchaseRules.MentionsPurchase
                ? L.T("O link de calendário faz parte da assinatura.")
                : L.T("O link de calendário não faz parte do plano grátis."));
    }

    /// <summary>
    /// A tenantId lets the caller check a tenant other than the current user's.
    /// </summary>
    public async Task RequireApiAsync(Guid? tenantId = null)
    {
        if (limits.Enabled && !await IsUnlockedAsync(tenantId ?? await plans.TenantOfUserAsync(user.UserId)))
            throw new PlanLimitException(PurchaseRules.MentionsPurchase
                ? L.T("A API faz parte da assinatura.")
                : L.T("A API não faz parte do plano grátis."));
    }

    /// <summary>
    /// Conta o uso do mês. Com <paramref name="tenantId"/> olha outra conta, como quando o assistente
    /// roda por uma conexão.
    /// </summary>
    public async Task<AssistantUsage> AssistantUsageAsync(Guid? tenantId = null)
    {
        Guid tenant = tenantId ?? await plans.TenantOfUserAsync(user.UserId);
        var (month, next) = Month();
        int used = await plans.AssistantActionsAsync(tenant, month);
        // Limit is null when limits are off or the tenant is unlocked, which makes
        // RequireAssistantActionAsync pass.
        bool capped = limits.Enabled && !await IsUnlockedAsync(tenant);
        return new AssistantUsage(used, capped ? limits.FreeAssistantActions : null, next);
    }

    public async Task RequireAssistantActionAsync(Guid tenantId)
    {
        AssistantUsage usage = await AssistantUsageAsync(tenantId);
        // Passes while Used is below the limit: with a limit of 20, the check passes at 19 used
        // and throws at 20.
        if (usage.Limit is not { } max || usage.Used < max)
            return;
        // ResetsAt is shown as a short date in the current language's culture.
        var resets = usage.ResetsAt.ToString("d", L.Culture(L.Current));
        throw new PlanLimitException(PurchaseRules.MentionsPurchase
            ? L.T("O assistente de IA já fez as {0} alterações do plano grátis neste mês. Elas voltam em {1}; consultar continua liberado. Assine para usar sem limite.",
                max, resets)
            : L.T("O assistente de IA já fez as {0} alterações do plano grátis neste mês. Elas voltam em {1}; consultar continua liberado.",
                max, resets));
    }

    /// <summary>Conta uma alteração do assistente.</summary>
    public Task RecordAssistantActionAsync(Guid tenantId) =>
        plans.AddAssistantActionAsync(tenantId, Month().Month);

    /// <summary>
    /// Keys usage by the first day of the current UTC month. The reset is midnight UTC on the first
    /// day of the following month, and AddMonths rolls December into January of the next year.
    /// </summary>
    private (DateOnly Month, DateTime NextReset) Month()
    {
        DateTime now = clock.UtcNow;
        var month = new DateOnly(now.Year, now.Month, 1);
        return (month, month.AddMonths(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc));
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this means limits are disabled, or the board has a
    /// tenant and that tenant is unlocked. A board with no tenant counts as locked.
    /// </summary>
    public async Task<bool> BoardUnlockedAsync(Guid boardId) =>
        !limits.Enabled || await plans.TenantOfBoardAsync(boardId) is { } tenant && await IsUnlockedAsync(tenant);

    /// <summary>
    /// Same rule as for boards: a task without a tenant counts as locked while limits are enabled.
    /// </summary>
    public async Task<bool> TaskUnlockedAsync(Guid taskId) =>
        !limits.Enabled || await plans.TenantOfTaskAsync(taskId) is { } tenant && await IsUnlockedAsync(tenant);

    public async Task<bool> TenantUnlockedAsync(Guid tenantId) =>
        !limits.Enabled || await IsUnlockedAsync(tenantId);

    /// <summary>
    /// Ignores limits.Enabled, so public callers test that first.
    /// </summary>
    private async Task<bool> IsUnlockedAsync(Guid tenantId) =>
        (await plans.GetAsync(tenantId)).IsUnlocked(clock.UtcNow);

    /// <summary>
    /// Uses binary units with at most one decimal, and the decimal separator follows the current
    /// culture: 1,572,864 bytes gives 1.5 MB and 512 bytes gives 0.5 KB.
    /// </summary>
    public static string FormatSize(long bytes) => bytes switch
    {
        >= 1_073_741_824L => $"{bytes / 1_073_741_824.0:0.#} GB",
        >= 1_048_576L => $"{bytes / 1_048_576.0:0.#} MB",
        _ => $"{bytes / 1024.0:0.#} KB"
    };
}
