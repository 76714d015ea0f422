/*
 * Stand-in for the app's API server: the small contexts Core's services are built with. The
 * acting person comes from the bearer token (set per request by UseBearer); the unit of work just
 * runs the work, as the store has no transactions; the change feed has nobody listening, so it does
 * nothing (the webhook outbox is WebhookRepository). The activity log fills in who, when and whose
 * task.
 */
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Server;

/// <summary>The person the current request acts for; empty on the anonymous routes.</summary>
public sealed class RequestUser : ICurrentUserContext
{
    public Guid UserId { get; set; }
}

public sealed class UnitOfWork : IUnitOfWork
{
    public Task ExecuteAsync(Func<Task> work) => work();
    public Task<T> ExecuteAsync<T>(Func<Task<T>> work) => work();
}

public sealed class ChangeFeed : IChangeFeed
{
    public Task TaskChangedAsync(Guid taskId) => Task.CompletedTask;
    public Task BoardChangedAsync(Guid? boardId) => Task.CompletedTask;
    public Task AccessChangedAsync(Guid userId) => Task.CompletedTask;
    public Task TypingAsync(Guid taskId) => Task.CompletedTask;
}

public sealed class ActivityLogRepository(Store store, ICurrentUserContext user, IClock clock) : IActivityLogRepository
{
    public Task<List<ActivityLogEntry>> GetByTaskAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Activity.Where(e => e.TaskId == taskId).Select(Store.Copy).ToList());
    }

    /// <summary>Services hand over only the task, the kind and the text; the rest is filled in here.</summary>
    public Task AddAsync(ActivityLogEntry entry)
    {
        lock (store.Gate)
        {
            var stored = Store.Copy(entry);
            if (stored.Id == Guid.Empty) stored.Id = Guid.NewGuid();
            if (stored.CreatedAt == default) stored.CreatedAt = clock.UtcNow;
            stored.ActorUserId ??= user.UserId == Guid.Empty ? null : user.UserId;
            if (stored.OwnerUserId == Guid.Empty)
                stored.OwnerUserId = store.Tasks.FirstOrDefault(t => t.Id == entry.TaskId)?.OwnerUserId ?? Guid.Empty;
            store.Activity.Add(stored);
        }
        return Task.CompletedTask;
    }
}
