/*
 * Wraps the HTTP board and task queries for IBoardQueries and ITaskQueries. The boards, each
 * scope's columns, labels, fields and tasks, and each task's history go through OfflineRead.GetAsync
 * under the keys OfflineCache reads, so the main screen and the task sheet show the copies kept
 * last time while the server cannot be reached. Comment search has no cache and always asks the
 * server; a single task, offline, is looked up in the kept task lists.
 */
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Services.Offline;

/// Boards and their structure read through to the cache offline.
public sealed class OfflineBoardQueries(HttpBoardQueries inner, OfflineStore store, OfflineState state) : IBoardQueries
{
	public Task<List<Board>> GetBoardsAsync() => OfflineRead.GetAsync(store, state, "boards", inner.GetBoardsAsync);
	public Task<List<BoardColumn>> GetColumnsAsync(TaskScope scope) => OfflineRead.GetAsync(store, state, OfflineRead.Columns(scope), () => inner.GetColumnsAsync(scope));
	public Task<List<Label>> GetLabelsAsync(TaskScope scope) => OfflineRead.GetAsync(store, state, OfflineRead.Labels(scope), () => inner.GetLabelsAsync(scope));
	public Task<List<BoardField>> GetFieldsAsync(TaskScope scope) => OfflineRead.GetAsync(store, state, OfflineRead.Fields(scope), () => inner.GetFieldsAsync(scope));
}

/// Task lists and history read through to the cache offline.
public sealed class OfflineTaskQueries(HttpTaskQueries inner, OfflineStore store, OfflineState state) : ITaskQueries
{
	public Task<List<TaskItem>> GetTasksAsync(TaskScope scope, TaskListFilter filter, DateOnly today)
		=> OfflineRead.GetAsync(store, state, OfflineRead.Tasks(scope, filter), () => inner.GetTasksAsync(scope, filter, today));

	public Task<Dictionary<string, HashSet<Guid>>> SearchCommentsAsync(TaskScope scope, string query) => inner.SearchCommentsAsync(scope, query);

	public Task<List<ActivityLogEntry>> GetHistoryAsync(Guid taskId)
		=> OfflineRead.GetAsync(store, state, OfflineRead.History(taskId), () => inner.GetHistoryAsync(taskId), () => []);

	public async Task<TaskItem?> GetTaskAsync(Guid taskId)
	{
		try
		{
			return await inner.GetTaskAsync(taskId);
		}
		catch (ServerUnavailableException ex)
		{
			state.ReportOffline(ex);
			// A task made offline is known only here, under the temporary id it was given.
			return store.GetAll<List<TaskItem>>("tasks:").SelectMany(t => t).FirstOrDefault(t => t.Id == taskId) ?? throw ex;
		}
	}
}
