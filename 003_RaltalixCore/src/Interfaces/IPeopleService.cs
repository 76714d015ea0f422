/*
 * Caller-facing sharing contract for tasks and boards, built in mirrored pairs. One set lists the
 * people, shares with a permission and unshares. The other invites by e-mail, lists pending
 * invites and cancels them. Direct shares name an existing user by id, while invites name an
 * address, and cancelling an invite is keyed by that same address.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IPeopleService
{
    Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId);
    Task ShareTaskAsync(Guid taskId, Guid userId, SharePermission permission);
    Task UnshareTaskAsync(Guid taskId, Guid userId);

    Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId);
    Task ShareBoardAsync(Guid boardId, Guid userId, SharePermission permission);
    Task UnshareBoardAsync(Guid boardId, Guid userId);

    Task<Person?> FindByEmailAsync(string email);

    /// <summary>
    /// Those the caller may pick when sharing, as distinct from those already shared with.
    /// </summary>
    Task<List<Person>> GetColleaguesAsync();

    /// <summary>Invites somebody by e-mail to the task, with the permission they get if they accept (G-163).</summary>
    Task<ShareInviteResult> InviteToTaskAsync(Guid taskId, string email, SharePermission permission);

    Task<List<PendingShare>> GetTaskInvitesAsync(Guid taskId);
    Task CancelTaskInviteAsync(Guid taskId, string email);

    /// <summary>Invites somebody by e-mail to the board — the mirror of <see cref="InviteToTaskAsync"/> (see
    /// docs/sharing.md).</summary>
    Task<ShareInviteResult> InviteToBoardAsync(Guid boardId, string email, SharePermission permission);

    Task<List<PendingShare>> GetBoardInvitesAsync(Guid boardId);
    Task CancelBoardInviteAsync(Guid boardId, string email);
}
