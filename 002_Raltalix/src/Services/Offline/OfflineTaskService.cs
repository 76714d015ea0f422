/*
 * Wraps the HTTP task service for ITaskService. Creating, moving, placing, completing and
 * reopening a task try the server first; on ServerUnavailableException the change is made on
 * every kept task list under "tasks:" and queued as an OfflineOperation, which OfflineSync sends
 * later in order. A task created offline gets a temporary id; while its CreateTask waits in the
 * queue the store counts it as pending, and changes to it skip the server and queue behind it.
 * The other changes go straight to the server.
 */
using System.Text.Json;
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Services.Offline;

/// <summary>Tarefas com fila offline — criar, mover, concluir e reabrir esperam a conexão voltar.</summary>
public sealed class OfflineTaskService(HttpTaskService inner, OfflineStore store, OfflineState state) : ITaskService
{
	public async Task<TaskItem> CreateAsync(NewTask input)
	{
		try
		{
			var created = await inner.CreateAsync(input);
			state.ReportOnline();
			return created;
		}
		catch (ServerUnavailableException ex) { state.ReportOffline(ex); }

		// The new task goes at the end of its column in the kept lists of its board and of all
		// boards; archived, overdue and today's lists are left as they were.
		var task = new TaskItem
		{
			Id = Guid.NewGuid(), BoardId = input.BoardId, ColumnId = input.ColumnId, Title = input.Title.Trim(),
			DueDate = input.DueDate, Priority = input.Priority ?? TaskPriority.Medium, LabelIds = [.. input.LabelIds ?? []],
			Description = input.Description, ParentTaskId = input.ParentTaskId, StartDate = input.StartDate,
			CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow,
		};
		foreach (var scope in new[] { TaskScope.Board(input.BoardId), TaskScope.All })
			if (store.Get<List<TaskItem>>(OfflineRead.Tasks(scope, TaskListFilter.Active)) is { } list)
			{
				task.Position = list.Where(t => t.ColumnId == task.ColumnId).Select(t => t.Position + 1).DefaultIfEmpty(0).Max();
				store.Set(OfflineRead.Tasks(scope, TaskListFilter.Active), list.Append(task).ToList());
			}
		store.Enqueue(new OfflineOperation
		{
			Kind = OfflineOperationKind.CreateTask,
			TaskId = task.Id,
			NewTask = JsonSerializer.SerializeToNode(input, ApiJson.Options),
			Description = L.T("Criar a tarefa \"{0}\"", task.Title),
		});
		state.NotifyChanged();
		return task;
	}

	public Task MoveToColumnAsync(Guid taskId, Guid columnId, bool viaDrag = false) =>
		OrQueueAsync(() => inner.MoveToColumnAsync(taskId, columnId, viaDrag),
			new OfflineOperation { Kind = OfflineOperationKind.MoveTask, TaskId = taskId, ColumnId = columnId },
			t => L.T("Mover \"{0}\"", t), t => t.ColumnId = columnId);

	/// <summary>
	/// Offline the task takes the place of the task it goes before, or the column's end, in every
	/// kept list; the tasks after it shift when the server orders the column again.
	/// </summary>
	public Task PlaceAsync(Guid taskId, Guid columnId, Guid? beforeTaskId)
	{
		var before = beforeTaskId is { } anchor ? Find(anchor) : null;
		var position = before?.Position ?? int.MaxValue / 2;
		return OrQueueAsync(() => inner.PlaceAsync(taskId, columnId, beforeTaskId),
			new OfflineOperation { Kind = OfflineOperationKind.PlaceTask, TaskId = taskId, ColumnId = columnId, ItemId = beforeTaskId },
			t => L.T("Mover \"{0}\"", t), t => { t.ColumnId = columnId; t.Position = position - 1; });
	}

	public Task CompleteAsync(Guid taskId) =>
		OrQueueAsync(() => inner.CompleteAsync(taskId),
			new OfflineOperation { Kind = OfflineOperationKind.CompleteTask, TaskId = taskId },
			t => L.T("Concluir \"{0}\"", t), t => t.CompletedAt = DateTime.UtcNow);

	public Task ReopenAsync(Guid taskId) =>
		OrQueueAsync(() => inner.ReopenAsync(taskId),
			new OfflineOperation { Kind = OfflineOperationKind.ReopenTask, TaskId = taskId },
			t => L.T("Reabrir \"{0}\"", t), t => t.CompletedAt = null);

	public Task UpdateAsync(Guid taskId, TaskChanges changes) => inner.UpdateAsync(taskId, changes);
	public Task AssignAsync(Guid taskId, Guid? userId) => inner.AssignAsync(taskId, userId);
	public Task AdvanceAsync(Guid taskId) => inner.AdvanceAsync(taskId);
	public Task SetCompletedOnAsync(Guid taskId, DateOnly date) => inner.SetCompletedOnAsync(taskId, date);
	public Task ArchiveAsync(Guid taskId) => inner.ArchiveAsync(taskId);
	public Task RestoreAsync(Guid taskId) => inner.RestoreAsync(taskId);
	public Task<int> ArchiveCompletedAsync(Guid columnId) => inner.ArchiveCompletedAsync(columnId);
	public Task DeleteAsync(Guid taskId) => inner.DeleteAsync(taskId);

	/// <summary>
	/// The server first, unless the task waits in the queue itself; without a server the change is
	/// made on the kept copies of the task and queued, described with its title.
	/// </summary>
	private async Task OrQueueAsync(Func<Task> online, OfflineOperation operation, Func<string, string> describe, Action<TaskItem> change)
	{
		if (!store.IsPending(operation.TaskId))
			try
			{
				await online();
				state.ReportOnline();
				return;
			}
			catch (ServerUnavailableException ex) { state.ReportOffline(ex); }

		operation.Description = describe(Find(operation.TaskId)?.Title ?? "");
		store.UpdateAll<List<TaskItem>>("tasks:", list =>
		{
			foreach (var task in list.Where(t => t.Id == operation.TaskId)) change(task);
			return list;
		});
		store.Enqueue(operation);
		state.NotifyChanged();
	}

	private TaskItem? Find(Guid taskId) => store.GetAll<List<TaskItem>>("tasks:").SelectMany(t => t).FirstOrDefault(t => t.Id == taskId);
}
