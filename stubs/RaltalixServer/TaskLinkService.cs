/*
 * Stand-in for the app's API server: task links, as ITaskLinkService describes them. Both tasks of
 * a link must be ones the person may see, and the task changed (and a new parent) one they may
 * change. A task cannot block itself or wait, through other blockers, for a task that waits for
 * it; nor be put under itself or under one of its own subtasks. Removing a link that is not there, or detaching a task with no parent, does nothing.
 * Each change is written to the tasks' history and announced.
 */
using Raltalix.Core.Exceptions;
using Raltalix.Core.Integrations;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class TaskLinkService(
    ITaskLinkRepository links,
    ITaskRepository tasks,
    IActivityLogRepository activityLog,
    IChangeFeed changeFeed,
    IWebhookOutbox webhooks,
    Store store,
    ICurrentUserContext user) : ITaskLinkService
{
    public Task<TaskLinks> GetAsync(Guid taskId) => links.GetAsync(taskId);

    public async Task AddBlockerAsync(Guid taskId, Guid blockerTaskId)
    {
        var task = await RequireChangeAsync(taskId);
        var blocker = await RequireAsync(blockerTaskId);
        if (taskId == blockerTaskId)
            throw new DomainException(L.T("Uma tarefa não pode bloquear a si mesma."));
        if (task.BlockedByIds.Contains(blockerTaskId))
            return;
        if ((await links.GetAllBlockersAsync(blockerTaskId)).Contains(taskId))
            throw new DomainException(L.T("\"{0}\" já espera por esta tarefa.", blocker.Title));
        await links.AddDependencyAsync(taskId, blockerTaskId);
        await LogAsync(taskId, "BlockerAdded", L.T("Bloqueada por: {0}", blocker.Title));
        await webhooks.PublishAsync(taskId, WebhookEvent.DependencyAdded, blocker.Title);
        await changeFeed.TaskChangedAsync(taskId);
        await changeFeed.TaskChangedAsync(blockerTaskId);
    }

    public async Task RemoveBlockerAsync(Guid taskId, Guid blockerTaskId)
    {
        var task = await RequireChangeAsync(taskId);
        if (!task.BlockedByIds.Contains(blockerTaskId))
            return;
        await links.RemoveDependencyAsync(taskId, blockerTaskId);
        await LogAsync(taskId, "BlockerRemoved", L.T("Bloqueio removido"));
        await changeFeed.TaskChangedAsync(taskId);
        await changeFeed.TaskChangedAsync(blockerTaskId);
    }

    public async Task DetachFromParentAsync(Guid taskId)
    {
        var task = await RequireChangeAsync(taskId);
        if (task.ParentTaskId is not { } parentId)
            return;
        await links.DetachFromParentAsync(taskId);
        await LogAsync(taskId, "ParentRemoved", L.T("Deixou de ser subtarefa"));
        await changeFeed.TaskChangedAsync(taskId);
        await changeFeed.TaskChangedAsync(parentId);
    }

    public async Task SetParentAsync(Guid taskId, Guid parentTaskId)
    {
        var task = await RequireChangeAsync(taskId);
        var parent = await RequireChangeAsync(parentTaskId);
        if (task.ParentTaskId == parentTaskId)
            return;
        // Subindo a partir do novo pai, não se pode chegar à própria tarefa.
        for (TaskItem? up = parent; up is not null; up = up.ParentTaskId is { } next ? await tasks.GetByIdAsync(next) : null)
            if (up.Id == taskId)
                throw new DomainException(L.T("Uma tarefa não pode ficar dentro de si mesma nem de uma subtarefa dela."));
        await links.SetParentAsync(taskId, parentTaskId);
        await LogAsync(taskId, "ParentSet", L.T("Subtarefa de: {0}", parent.Title));
        await LogAsync(parentTaskId, "SubtaskAdded", L.T("Subtarefa adicionada: {0}", task.Title));
        await webhooks.PublishAsync(parentTaskId, WebhookEvent.SubtaskAdded, task.Title);
        await changeFeed.TaskChangedAsync(taskId);
        await changeFeed.TaskChangedAsync(parentTaskId);
        if (task.ParentTaskId is { } oldParent)
            await changeFeed.TaskChangedAsync(oldParent);
    }

    private async Task<TaskItem> RequireAsync(Guid taskId) =>
        await tasks.GetByIdAsync(taskId) ?? throw new NotFoundException(L.T("Tarefa não encontrada."));

    private async Task<TaskItem> RequireChangeAsync(Guid taskId)
    {
        var task = await RequireAsync(taskId);
        lock (store.Gate)
            store.RequireChange(user.UserId, task);
        return task;
    }

    private Task LogAsync(Guid taskId, string eventType, string description) =>
        activityLog.AddAsync(new ActivityLogEntry { TaskId = taskId, EventType = eventType, Description = description });
}
