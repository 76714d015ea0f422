/*
 * Who can see a task or board, and sharing either with a person at view or edit permission; people
 * are found by email or among colleagues.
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
    Task<Person> FindByEmailAsync(string email);
    Task<List<Person>> GetColleaguesAsync();
}
