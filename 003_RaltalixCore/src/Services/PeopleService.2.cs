/*
 * Manages who can reach a task or board and reads the related people lists, most of which are
 * passed straight to the people repository. Each change runs inside the unit of work: the share is
 * granted or revoked, task changes may be written to the activity log, a notification goes out
 * when someone is first added, and the change feed is signalled for both the resource and the
 * affected user's access. Email lookup validates the address before querying.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

public class PeopleService : IPeopleService
{
    private readonly IPeopleRepository       _people;
    private readonly IShareRepository        _shares;
    private readonly ITaskRepository         _tasks;
    private readonly IUserRepository         _users;
    private readonly IActivityLogRepository  _activityLog;
    private readonly IUnitOfWork             _unitOfWork;
    private readonly ICurrentUserContext     _current;
    private readonly INotifier               _notifier;
    private readonly IChangeFeed             _changeFeed;

    public PeopleService(
        IPeopleRepository people, IShareRepository shares, ITaskRepository tasks, IUserRepository users,
        IActivityLogRepository activityLog, IUnitOfWork unitOfWork, ICurrentUserContext current,
        INotifier notifier, IChangeFeed changeFeed)
    {
        _people = people; _shares = shares; _tasks = tasks; _users = users;
        _activityLog = activityLog; _unitOfWork = unitOfWork; _current = current;
        _notifier = notifier; _changeFeed = changeFeed;
    }

    public Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId)
        => _people.GetTaskPeopleAsync(taskId);

    public Task ShareTaskAsync(Guid taskId, Guid userId, SharePermission permission) => _unitOfWork.ExecuteAsync(async () =>
    {
        var user = await _users.GetByIdAsync(userId)
            ?? throw new DomainException(L.T("Pessoa não encontrada."));

        var people  = await _people.GetTaskPeopleAsync(taskId);
        // Only direct membership counts, so someone who reaches the task only through a board is
        // still treated as new and notified. This must be read before ShareAsync, which would
        // otherwise make everyone look already present.
        var isNew   = !people.Any(p => p.UserId == userId && !p.ViaBoard);

        // Runs even when the person is already on the task, so a permission change is also written
        // and logged.
        await _shares.ShareAsync(ShareResourceType.Task, taskId, userId, permission);
        await LogAsync(taskId, "Shared", L.T("{0} incluída na tarefa ({1})", user.Name, Describe(permission)));

        // The point is knowing someone was added — so we tell them, once, and only if
        // that's actually news to them.
        if (isNew)
        {
            await _notifier.TaskToAsync(taskId, userId, NotificationType.AddedToTask,
                new Localized("{{actor}} incluiu você em {{task}}"));
        }
        // Both the task and the user's access list are signalled, since the user's set of visible
        // resources changed as well as the task.
        await _changeFeed.TaskChangedAsync(taskId);
        await _changeFeed.AccessChangedAsync(userId);
    });

    public Task UnshareTaskAsync(Guid taskId, Guid userId) => _unitOfWork.ExecuteAsync(async () =>
    {
        // The task is loaded before revoking so its assignee and owner can be checked afterwards.
        var task = await _tasks.GetByIdAsync(taskId)
            ?? throw new DomainException(L.T("Tarefa não encontrada."));
        var user = await _users.GetByIdAsync(userId)
            ?? throw new DomainException(L.T("Pessoa não encontrada."));

        await _shares.RevokeAsync(ShareResourceType.Task, taskId, userId);

        // After revoking the direct share the user may still reach the task another way, such as
        // through a board. The assignee is cleared only when no entry for them remains in the
        // task's people list.
        if (task.AssignedToUserId == userId)
        {
            var stillOnTask = (await _people.GetTaskPeopleAsync(taskId)).Any(p => p.UserId == userId);
            if (!stillOnTask)
                await _tasks.ClearAssigneeAsync(taskId, userId);
        }

        // The departure is logged only when the current user owns the task; otherwise no history
        // entry is written.
        if (task.OwnerUserId == _current.UserId)
            await LogAsync(taskId, "Unshared", L.T("{0} saiu da tarefa", user.Name));

        await _changeFeed.TaskChangedAsync(taskId);
        await _changeFeed.AccessChangedAsync(userId);
    });

    public Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId)
        => _people.GetBoardPeopleAsync(boardId);

    public Task ShareBoardAsync(Guid boardId, Guid userId, SharePermission permission) => _unitOfWork.ExecuteAsync(async () =>
    {
        var before = await _people.GetBoardPeopleAsync(boardId);
        // Unlike the task check, any existing entry counts here, with no filtering on how the
        // person is linked.
        var isNew  = !before.Any(p => p.UserId == userId);

        await _shares.ShareAsync(ShareResourceType.Board, boardId, userId, permission);

        if (isNew)
        {
            await _notifier.BoardToAsync(boardId, userId, NotificationType.AddedToBoard,
                new Localized("{{actor}} incluiu você no quadro {{board}}"));
        }
        await _changeFeed.BoardChangedAsync(boardId);
        await _changeFeed.AccessChangedAsync(userId);
    });

    public Task UnshareBoardAsync(Guid boardId, Guid userId) => _unitOfWork.ExecuteAsync(async () =>
    {
        // No task or user lookup is made here, so no DomainException is raised by this method
        // itself.
        await _shares.RevokeAsync(ShareResourceType.Board, boardId, userId);
        await _changeFeed.BoardChangedAsync(boardId);
        await _changeFeed.AccessChangedAsync(userId);
    });

    public async Task<Person> FindByEmailAsync(string email)
    {
        // A null email throws here before validation is reached.
        email = email.Trim();

        if (!System.Net.Mail.MailAddress.TryCreate(email, out var address) || address.Address != email)
            throw new DomainException(L.T("Informe um e-mail válido."));

        return await _people.FindByEmailAsync(email);
    }

    public Task<List<Person>> GetColleaguesAsync()
        => _people.GetColleaguesAsync();

    private static string Describe(SharePermission permission)
        => permission == SharePermission.Edit ? L.T("pode editar") : L.T("pode ver");

    private Task LogAsync(Guid taskId, string eventType, string description)
        => _activityLog.AddAsync(new ActivityLogEntry { TaskId = taskId, EventType = eventType, Description = description });
}
