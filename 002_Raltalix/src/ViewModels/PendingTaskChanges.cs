/*
 * Shows each task as its last confirmed copy with queued edits applied on top, so edits appear
 * before the server answers. RunAsync queues an edit and chains its send after the previous send
 * for the same task. A successful send folds the edit into the confirmed copy, and the edit leaves
 * the queue whether the send succeeds or fails.
 */
using System.Text.Json;
using Raltalix.Core.Models;
using Raltalix.Core.Api;

namespace Raltalix.ViewModels;

public sealed class PendingTaskChanges
{
    private readonly Dictionary<Guid, TaskItem> _server = [];
    private readonly List<Change> _pending = [];
    /// <summary>
    /// Tail of each task's send chain, so the next edit for that task waits for it.
    /// </summary>
    private readonly Dictionary<Guid, Task> _last = [];

    public bool Has(Guid taskId) => _pending.Any(c => c.TaskId == taskId);

    public TaskItem Show(TaskItem fromServer)
    {
        _server[fromServer.Id] = fromServer;

        return Has(fromServer.Id)
            ? Current(fromServer.Id)
            : fromServer;
    }

    public TaskItem Server(Guid taskId)
        => _server[taskId];

    public void SetServer(TaskItem task)
        => _server[task.Id] = task;

    public TaskItem Current(Guid taskId)
    {
        // Edits run on a clone, so the stored confirmed copy is never changed in place.
        var task = Clone(_server[taskId]);

        foreach (var change in _pending.Where(c => c.TaskId == taskId))
            change.Apply(task);

        return task;
    }

    public async Task RunAsync(
        TaskItem shown,
        Action<TaskItem> apply,
        Func<Task> send,
        Action changed)
    {
        var taskId = shown.Id;

        // With no edit queued, the shown copy becomes the base unless the stored one is newer:
        // stored Version 3 and shown 5 replaces it, while stored 6 keeps it.
        if (!Has(taskId)
            && (!_server.TryGetValue(taskId, out var current)
                || current.Version <= shown.Version))
        {
            _server[taskId] = Clone(shown);
        }

        var change = new Change(taskId, apply);
        _pending.Add(change);
        changed();

        var previous = _last.GetValueOrDefault(taskId);
        var sending = SendInOrderAsync(previous, change, send);
        _last[taskId] = sending;

        try
        {
            await sending;
        }
        catch
        {
            // The failed edit has already left the queue here, so the view redraws without it.
            changed();
            throw;
        }
        finally
        {
            // The entry is removed only if it is still this send, so a later edit's chain
            // survives.
            if (_last.TryGetValue(taskId, out var latest)
                && latest == sending)
                _last.Remove(taskId);
        }
    }

    private async Task SendInOrderAsync(
        Task? previous,
        Change change,
        Func<Task> send)
    {
        if (previous != null)
        {
            // An earlier failure is ignored, and this edit is still sent.
            try { await previous; }
            catch (Exception) { }
        }

        try
        {
            await send();

            var confirmed = Clone(_server[change.TaskId]);
            change.Apply(confirmed);
            _server[change.TaskId] = confirmed;
        }
        finally
        {
            _pending.RemoveAll(c => ReferenceEquals(c, change));
        }
    }

    /// <summary>
    /// Deep copy by a JSON round trip with the API's options.
    /// </summary>
    public static TaskItem Clone(TaskItem task)
        => JsonSerializer.Deserialize<TaskItem>(
               JsonSerializer.Serialize(task, ApiJson.Options),
               ApiJson.Options)!;

    private sealed record Change(Guid TaskId, Action<TaskItem> Apply);
}
