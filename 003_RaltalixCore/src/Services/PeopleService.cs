/*
 * Manages who can reach tasks and boards: sharing with existing users, revoking access, and
 * inviting e-mail addresses that have no user yet. Most changes run inside the unit of work's
 * ExecuteAsync. Each one changes the share first, then logs activity, notifies, and publishes a
 * webhook if an outbox was supplied. Each ends by pushing change-feed events for the resource and,
 * where a user is involved, for that user. An invite first looks the address up, and a known
 * person goes through the normal share path; otherwise a pending invite is stored and mailed when
 * the repository reports a change.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using System.Net.Mail;

namespace Raltalix.Core.Services;

public class PeopleService : IPeopleService
{
    private readonly IPeopleRepository _people;
    private readonly IShareRepository _shares;
    private readonly ITaskRepository _tasks;
    private readonly IUserRepository _users;
    private readonly IActivityLogRepository _activityLog;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICurrentUserContext _current;
    private readonly INotifier _notifier;
    private readonly IChangeFeed _changeFeed;
    /// <summary>
    /// Optional; when null, the sharing flows run without publishing any webhook events.
    /// </summary>
    private readonly IWebhookOutbox? _webhooks;
    /// <summary>
    /// Optional; when null, invites are still stored but no mail goes out.
    /// </summary>
    private readonly IShareInviteMailer? _inviteMailer;

    public PeopleService(
        IPeopleRepository people,
        IShareRepository shares,
        ITaskRepository tasks,
        IUserRepository users,
        IActivityLogRepository activityLog,
        IUnitOfWork unitOfWork,
        ICurrentUserContext current,
        INotifier notifier,
        IChangeFeed changeFeed,
        IWebhookOutbox? webhooks = null,
        IShareInviteMailer? inviteMailer = null)
    {
        _people = people;
        _shares = shares;
        _tasks = tasks;
        _users = users;
        _activityLog = activityLog;
        _unitOfWork = unitOfWork;
        _current = current;
        _notifier = notifier;
        _changeFeed = changeFeed;
        _webhooks = webhooks;
        _inviteMailer = inviteMailer;
    }

    public Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId) => _people.GetTaskPeopleAsync(taskId);

    public Task ShareTaskAsync(Guid taskId, Guid userId, SharePermission permission) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The user must exist before anything is written, so an unknown id fails the whole
            // unit of work.
            var user = await _users.GetByIdAsync(userId) ?? throw new DomainException(L.T("Pessoa não encontrada."));

            var people = await _people.GetTaskPeopleAsync(taskId);
            // Computed before ShareAsync so it reflects the prior state, since afterwards the user
            // would always be found. Someone listed only through the board (ViaBoard) counts as
            // new and gets the notification. Re-sharing with a direct member only changes the
            // permission and logs it.
            var isNew = !people.Any(p => p.UserId == userId && !p.ViaBoard);

            await _shares.ShareAsync(ShareResourceType.Task, taskId, userId, permission);
            await LogAsync(taskId, "Shared", L.T("{0} incluída na tarefa ({1})", user.Name, Describe(permission)));

            if (isNew)
            {
                await _notifier.TaskToAsync(taskId, [userId], NotificationType.AddedToTask, new Localized("{{actor}} incluiu você em {{task}}"));
                if (_webhooks is not null)
                    await _webhooks.PublishAsync(taskId, WebhookEvent.PersonAdded, user.Name);
            }

            await _changeFeed.TaskChangedAsync(taskId);
            await _changeFeed.AccessChangedAsync(userId);
        });

    public Task UnshareTaskAsync(Guid taskId, Guid userId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var task = await _tasks.GetByIdAsync(taskId) ?? throw new DomainException(L.T("Tarefa não encontrada."));
            var user = await _users.GetByIdAsync(userId) ?? throw new DomainException(L.T("Pessoa não encontrada."));

            // After revoking, people are re-read. If the user still appears, for example through
            // the board, the assignment is kept; otherwise a matching assignee is cleared.
            await _shares.RevokeAsync(ShareResourceType.Task, taskId, userId);

            // Se era a responsável por executar, remove a atribuição também.
            if (task.AssignedToUserId == userId && !(await _people.GetTaskPeopleAsync(taskId)).Any(p => p.UserId == userId))
                await _tasks.ClearAssigneeAsync(taskId, userId);

            // The "Unshared" entry is written only when the caller owns the task.
            if (task.OwnerUserId == _current.UserId)
                await LogAsync(taskId, "Unshared", L.T("{0} saiu da tarefa", user.Name));

            await _changeFeed.TaskChangedAsync(taskId);
            await _changeFeed.AccessChangedAsync(userId);
        });

    // ----- Quadros -----

    public Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId) => _people.GetBoardPeopleAsync(boardId);

    public Task ShareBoardAsync(Guid boardId, Guid userId, SharePermission permission) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var people = await _people.GetBoardPeopleAsync(boardId);
            // Any presence on the board counts here, so re-sharing only updates the permission
            // without notifying.
            var isNew = !people.Any(p => p.UserId == userId);

            await _shares.ShareAsync(ShareResourceType.Board, boardId, userId, permission);

            if (isNew)
            {
                await _notifier.BoardToAsync(boardId, userId, NotificationType.AddedToBoard, new Localized("{{actor}} incluiu você no quadro {{board}}"));
                if (_webhooks is not null)
                {
                    // The user is loaded only to put a name on the webhook; if none is found, the
                    // webhook is skipped without error.
                    var person = await _users.GetByIdAsync(userId);
                    if (person is not null)
                        await _webhooks.PublishBoardAsync(boardId, WebhookEvent.BoardPersonAdded, person.Name);
                }
            }

            await _changeFeed.BoardChangedAsync(boardId);
            await _changeFeed.AccessChangedAsync(userId);
        });

    public Task UnshareBoardAsync(Guid boardId, Guid userId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // Only the board share is revoked; unlike the task case, there is no assignee cleanup
            // or activity entry.
            await _shares.RevokeAsync(ShareResourceType.Board, boardId, userId);

            await _changeFeed.BoardChangedAsync(boardId);
            await _changeFeed.AccessChangedAsync(userId);
        });

    // ----- Convites por e-mail -----

    public Task<Person?> FindByEmailAsync(string email) => _people.FindByEmailAsync(ValidEmail(email));

    public Task<List<Person>> GetColleaguesAsync() => _people.GetColleaguesAsync();

    public async Task<ShareInviteResult> InviteToTaskAsync(Guid taskId, string email, SharePermission permission)
    {
        email = ValidEmail(email);
        // The lookup runs outside a unit of work because ShareTaskAsync opens its own.
        if (await _people.FindByEmailAsync(email) is { } existing)
        {
            await ShareTaskAsync(taskId, existing.UserId, permission);
            return ShareInviteResult.Shared;
        }

        await _unitOfWork.ExecuteAsync(async () =>
        {
            // When the repository reports no change, nothing is logged or mailed, but the task
            // change event is still published.
            var (changed, title) = await _shares.InviteEmailAsync(ShareResourceType.Task, taskId, email, permission);
            if (changed)
            {
                await LogAsync(taskId, "Invited", L.T("Convite enviado para {0} ({1})", email, Describe(permission)));
                await SendInviteAsync(email, ShareResourceType.Task, title);
            }
            await _changeFeed.TaskChangedAsync(taskId);
        });
        return ShareInviteResult.EmailSent;
    }

    public Task<List<PendingShare>> GetTaskInvitesAsync(Guid taskId) =>
        _shares.GetPendingAsync(ShareResourceType.Task, taskId);

    public Task CancelTaskInviteAsync(Guid taskId, string email) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // Trimming matches the trimmed form that ValidEmail gives to InviteEmailAsync, so
            // stray spaces still cancel the right invite.
            await _shares.CancelPendingAsync(ShareResourceType.Task, taskId, email.Trim());
            await _changeFeed.TaskChangedAsync(taskId);
        });

    public async Task<ShareInviteResult> InviteToBoardAsync(Guid boardId, string email, SharePermission permission)
    {
        email = ValidEmail(email);
        if (await _people.FindByEmailAsync(email) is { } existing)
        {
            await ShareBoardAsync(boardId, existing.UserId, permission);
            return ShareInviteResult.Shared;
        }

        // Unlike task invites, board invites write no activity entry and push no change-feed
        // event.
        await _unitOfWork.ExecuteAsync(async () =>
        {
            var (changed, name) = await _shares.InviteEmailAsync(ShareResourceType.Board, boardId, email, permission);
            if (changed)
                await SendInviteAsync(email, ShareResourceType.Board, name);
        });
        return ShareInviteResult.EmailSent;
    }

    public Task<List<PendingShare>> GetBoardInvitesAsync(Guid boardId) =>
        _shares.GetPendingAsync(ShareResourceType.Board, boardId);

    public Task CancelBoardInviteAsync(Guid boardId, string email) =>
        _shares.CancelPendingAsync(ShareResourceType.Board, boardId, email.Trim());

    // ----- Helpers -----

    private async Task SendInviteAsync(string email, ShareResourceType resourceType, string resourceName)
    {
        // Mail goes out only when a mailer exists and the current user's record can be loaded,
        // because the inviter's name goes into the message. Send is called without awaiting.
        if (_inviteMailer is not null && await _users.GetByIdAsync(_current.UserId) is { } inviter)
            _inviteMailer.Send(email, inviter.Name, resourceType, resourceName);
    }

    private static string ValidEmail(string email)
    {
        email = email.Trim();
        // Parsing must give back exactly the trimmed input, so a display-name form such as a name
        // followed by an address in angle brackets is rejected, since its parsed Address is only
        // the inner part. An empty string fails to parse and throws.
        if (!MailAddress.TryCreate(email, out var address) || address.Address != email)
            throw new DomainException(L.T("Informe um e-mail válido."));
        return email;
    }

    /// <summary>
    /// Every permission other than Edit is described as view-only.
    /// </summary>
    private static string Describe(SharePermission permission) =>
        permission == SharePermission.Edit ? L.T("pode editar") : L.T("pode ver");


    /// <summary>
    /// Activity entries are tied to a task id, so only the task flows write them.
    /// </summary>
    private Task LogAsync(Guid taskId, string eventType, string description) =>
        _activityLog.AddAsync(new ActivityLogEntry
        {
            TaskId = taskId,
            EventType = eventType,
            Description = description
        });
}
