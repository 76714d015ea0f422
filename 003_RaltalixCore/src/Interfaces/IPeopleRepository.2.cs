using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IPeopleRepository
{
    Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId);
    Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId);
    /// <summary>
    /// Finds only people the caller may share with.
    /// </summary>
    Task<Person> FindByEmailAsync(string email);
    Task<List<Person>> GetColleaguesAsync();

    // Whether sharing with this person is possible at all.
    Task<bool> CanSeeAsync(Guid userId);
}
