/*
 * Read-only directory contract: who a task or board reaches and through which share, lookup by
 * e-mail, the people one may share with, and whether a given user may be shown to the caller.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>The people directory — everyone a task or a board has been shared with (see docs/sharing.md). It says how
/// each one reaches it (<see cref="TaskPerson.SharedVia"/>) but stores nothing, so it has no writes.</summary>
public interface IPeopleRepository
{
    Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId);
    Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId);

    Task<Person?> FindByEmailAsync(string email);

    /// <summary>Everyone a shared resource may be given to (see docs/sharing.md).</summary>
    Task<List<Person>> GetColleaguesAsync();

    /// <summary>Whether the user may be shown to the caller — a member of this scope, or someone something is shared
    /// with (see docs/sharing.md).</summary>
    Task<bool> CanSeeAsync(Guid userId);
}
