using System.Threading;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Plans;

/// <summary>
/// Whether this request may mention purchases ("assine", the subscription link and the automatic billing line).
/// Apple's application review rejects any in-app reference to a feature's price or a link to buy it outside, even
/// when what is offered has no price at all, so on the store's requests every message stays quiet about money and only
/// tells the neutral truth, "this plan has one board". Carried in an async local only, the way <see cref="L"/>'s
/// language is, so every request carries it without each call having to pass it. Where no request sets it, only an
/// iOS process counts as the store's build.
/// </summary>
public static class PurchaseRules
{
    /// <summary>The optional header every platform's client sends on a request from the store's build.</summary>
    public const string Header = "X-Raltalix-Store";

    /// <summary>The only value the header takes on purpose, any other reads the same as a request without one at all.</summary>
    public const string AppStore = "apple";

    /// <summary>Whether a message may still mention paying where this request was made, iff it isn't from the store's build.</summary>
    public static bool MentionsPurchase => !(Scoped.Value ?? OperatingSystem.IsIOS());

    /// <summary>
    /// Only the exact value "apple" marks the flow as the store's build; any other value, null
    /// included, stores false and so lets purchase wording through even on iOS.
    /// </summary>
    public static void UseForCurrentFlow(string? store) => Scoped.Value = store == AppStore;

    /// <summary>
    /// Nullable so an unset flow falls back to the operating system check, while a set false still
    /// overrides it on iOS.
    /// </summary>
    private static readonly AsyncLocal<bool?> Scoped = new();
}

/// <summary>
/// The plan's limits on boards, attachments, storage and paid features, checked against the tenant that owns the
/// board or task.
/// </summary>
public class PlanService
{
    private readonly IPlanRepository _plans;
    private readonly PlanLimits _limits;
    private readonly ICurrentUserContext _user;
    private readonly IClock _clock;

    public PlanService(IPlanRepository plans, PlanLimits limits, ICurrentUserContext user, IClock clock)
    {
        _plans = plans;
        _limits = limits;
        _user = user;
        _clock = clock;
    }

    /// <summary>What to show in settings for the current user's own tenant.</summary>
    public async Task<PlanStatus> CurrentAsync()
    {
        var tenant = await _plans.TenantOfUserAsync(_user.UserId);
        var plan = await _plans.GetAsync(tenant);
        // With limits off every tenant reads as paid, so the status shows no board or attachment
        // caps.
        var paid = !_limits.Enabled || plan.IsUnlocked(_clock.UtcNow);
        return new PlanStatus(
            Enabled: _limits.Enabled,
            Kind: plan.Kind,
            Unlocked: paid,
            PaidUntil: plan.PaidUntil,
            BoardsAllowed: paid ? null : _limits.FreeBoards,
            AttachmentSizeLimitBytes: paid ? null : _limits.FreeAttachmentBytes,
            AutomationsEnabled: paid,
            IntegrationsEnabled: paid,
            CanCreateBoard: paid || await _plans.CountBoardsAsync(tenant) < _limits.FreeBoards,
            ManagedByAdmin: await _plans.IsManagedByAdminAsync(_user.UserId),
            StorageUsedBytes: await _plans.StorageUsedAsync(tenant),
            StorageLimitBytes: await StorageLimitAsync(tenant));
    }

    /// <summary>The space this tenant's attachments may take in all, null when limits are off.</summary>
    public async Task<long?> StorageLimitAsync(Guid tenantId)
    {
        if (!_limits.Enabled)
        {
            return null;
        }
        if (!await IsUnlockedAsync(tenantId))
        {
            return _limits.FreeStorageBytes;
        }
        // Only an unlocked tenant gets a storage size by kind; anything not an organization gets
        // the personal amount.
        var kind = await _plans.KindAsync(tenantId);
        return kind == TenantKind.Organization ? _limits.TeamStorageBytes : _limits.PersonalStorageBytes;
    }

    /// <summary>
    /// Lets an upload through only if what's already stored plus it still fits, counted against the task owner's
    /// tenant. The message changes with who is asking: someone outside that tenant, a member of an admin-managed
    /// team, or the owner.
    /// </summary>
    public async Task RequireStorageAsync(Guid taskId, long sizeBytes)
    {
        Guid tenant;
        long limit;
        // Limits off, a task with no tenant, or an unlocked tenant with no limit all let the
        // upload through unchecked.
        if (!_limits.Enabled || (await _plans.TenantOfTaskAsync(taskId)) is not { } found
            || await StorageLimitAsync(found) is not { } found2)
        {
            return;
        }
        tenant = found;
        limit = found2;
        var used = await _plans.StorageUsedAsync(tenant);
        // Equal to the limit still fits, so 900 MB used plus a 100 MB file against a 1000 MB limit
        // passes.
        if (used + sizeBytes <= limit)
        {
            return;
        }
        var usedText = FormatSize(used);
        var limitText = FormatSize(limit);
        // Someone uploading into another tenant's task gets no advice to delete or subscribe,
        // since the space isn't theirs to manage.
        if (await _plans.TenantOfUserAsync(_user.UserId) != tenant)
        {
            throw new PlanLimitException(L.T("O espaço de anexos de quem é dono desta tarefa acabou ({0} de {1}).", usedText, limitText));
        }
        // The admin-managed check comes before the purchase wording, so a managed member is never
        // told to subscribe.
        if (await _plans.IsManagedByAdminAsync(_user.UserId))
        {
            throw new PlanLimitException(L.T("O espaço de anexos da equipe acabou ({0} de {1}). Apague anexos antigos ou fale com o administrador da equipe.", usedText, limitText));
        }
        // An unlocked tenant that is still full falls through to the neutral message, as does any
        // request from the store's build.
        if (!await IsUnlockedAsync(tenant) && PurchaseRules.MentionsPurchase)
        {
            throw new PlanLimitException(L.T("O espaço de anexos do plano grátis acabou ({0} de {1}). Apague anexos antigos ou assine para ter mais espaço.", usedText, limitText));
        }
        throw new PlanLimitException(L.T("O espaço de anexos acabou ({0} de {1}). Apague anexos antigos para enviar mais.", usedText, limitText));
    }

    /// <summary>Rejects a new board once a free tenant has reached the free plan's board count.</summary>
    public async Task RequireNewBoardAsync()
    {
        if (!_limits.Enabled)
        {
            return;
        }
        var tenant = await _plans.TenantOfUserAsync(_user.UserId);
        if (await IsUnlockedAsync(tenant))
        {
            return;
        }
        // At or above the free count blocks, so with a free count of 1 the first board is allowed
        // and the second is refused.
        if (await _plans.CountBoardsAsync(tenant) >= _limits.FreeBoards)
        {
            var allowed = _limits.FreeBoards;
            var byAdmin = await _plans.IsManagedByAdminAsync(_user.UserId);
            throw new PlanLimitException(BoardLimitMessage(allowed, byAdmin));
        }
    }

    /// <summary>A single board gets its own singular wording.</summary>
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

    /// <summary>Rejects an attachment larger than the free plan allows when the task's tenant isn't unlocked.</summary>
    public async Task RequireAttachmentSizeAsync(Guid taskId, long sizeBytes)
    {
        // A file at or under the free size passes before any tenant lookup; so does a task with no
        // tenant.
        if (!_limits.Enabled || sizeBytes <= _limits.FreeAttachmentBytes)
        {
            return;
        }
        if (await _plans.TenantOfTaskAsync(taskId) is { } tenant && !await IsUnlockedAsync(tenant))
        {
            throw new PlanLimitException(await _plans.IsManagedByAdminAsync(_user.UserId)
                ? L.T("No plano grátis os anexos têm até {0}. Para enviar arquivos maiores, fale com o administrador da equipe.", FormatSize(_limits.FreeAttachmentBytes))
                : PurchaseRules.MentionsPurchase
                    ? L.T("No plano grátis os anexos têm até {0}. Assine para enviar arquivos maiores.", FormatSize(_limits.FreeAttachmentBytes))
                    : L.T("No plano grátis os anexos têm até {0}.", FormatSize(_limits.FreeAttachmentBytes)));
        }
    }

    /// <summary>The attachment size limit for this task, null when there is none.</summary>
    public async Task<long?> AttachmentLimitAsync(Guid taskId)
        => await TaskUnlockedAsync(taskId) ? null : _limits.FreeAttachmentBytes;

    /// <summary>
    /// Rejects automations on a board whose tenant isn't unlocked; a board with no tenant always
    /// passes.
    /// </summary>
    public async Task RequireAutomationsAsync(Guid boardId)
    {
        if (!await BoardUnlockedAsync(boardId))
        {
            throw new PlanLimitException(PurchaseRules.MentionsPurchase ? L.T("Automações fazem parte da assinatura.") : L.T("Automações não fazem parte do plano grátis."));
        }
    }

    /// <summary>
    /// Same rule as automations, with its own wording.
    /// </summary>
    public async Task RequireIntegrationsAsync(Guid boardId)
    {
        if (!await BoardUnlockedAsync(boardId))
        {
            throw new PlanLimitException(PurchaseRules.MentionsPurchase ? L.T("Integrações fazem parte da assinatura.") : L.T("Integrações não fazem parte do plano grátis."));
        }
    }

    /// <summary>
    /// Checked against the current user's own tenant, not any board's.
    /// </summary>
    public async Task RequireCalendarFeedAsync()
    {
        if (_limits.Enabled && !await IsUnlockedAsync(await _plans.TenantOfUserAsync(_user.UserId)))
        {
            throw new PlanLimitException(PurchaseRules.MentionsPurchase
                ? L.T("O link de calendário faz parte da assinatura.")
                : L.T("O link de calendário não faz parte do plano grátis."));
        }
    }

    /// <summary>True when limits are off, the board has no tenant, or its tenant is unlocked.</summary>
    public async Task<bool> BoardUnlockedAsync(Guid boardId)
    {
        if (!_limits.Enabled || (await _plans.TenantOfBoardAsync(boardId)) is not { } tenant)
        {
            return true;
        }
        return await IsUnlockedAsync(tenant);
    }

    /// <summary>
    /// True when limits are off, the task has no tenant, or its tenant is unlocked.
    /// </summary>
    public async Task<bool> TaskUnlockedAsync(Guid taskId)
    {
        if (!_limits.Enabled || (await _plans.TenantOfTaskAsync(taskId)) is not { } tenant)
        {
            return true;
        }
        return await IsUnlockedAsync(tenant);
    }

    /// <summary>
    /// For callers that already know the tenant; no lookup happens when limits are off.
    /// </summary>
    public async Task<bool> TenantUnlockedAsync(Guid tenantId)
    {
        return !_limits.Enabled || await IsUnlockedAsync(tenantId);
    }

    /// <summary>
    /// Unlocking is decided by the plan against the clock's current UTC time, so it can lapse
    /// between calls.
    /// </summary>
    private async Task<bool> IsUnlockedAsync(Guid tenantId)
    {
        var plan = await _plans.GetAsync(tenantId);
        return plan.IsUnlocked(_clock.UtcNow);
    }

    /// <summary>
    /// Powers of two, one decimal at most: 1572864 bytes reads "1.5 MB", 1073741824 reads "1 GB",
    /// anything under 1 MB in KB.
    /// </summary>
    public static string FormatSize(long bytes) => bytes >= 1L << 30
        ? $"{bytes / (double)(1L << 30):0.#} GB"
        : bytes >= 1L << 20 ? $"{bytes / (double)(1L << 20):0.#} MB" : $"{bytes / 1024.0:0.#} KB";
}
