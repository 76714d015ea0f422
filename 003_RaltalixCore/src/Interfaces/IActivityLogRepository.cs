/*
 * Stores activity log entries and reads back the entries for one task.
 */
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IActivityLogRepository
{
    Task<List<ActivityLogEntry>> GetByTaskAsync(Guid taskId);
    Task AddAsync(ActivityLogEntry entry);
}
