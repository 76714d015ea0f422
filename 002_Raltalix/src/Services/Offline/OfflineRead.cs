/*
 * Builds the keys the snapshot store keeps each dataset under, and reads through the store: a
 * read asks the server first and keeps what it answered, and when the server cannot be reached it
 * answers with the copy kept last time. The checklist, comment and task keys start with the
 * prefixes ("checklist:", "comments:", "tasks:") that the offline services search and update.
 */
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Services.Offline;

/// Cache keys and the read-through over the snapshot store.
public static class OfflineRead
{
	public static string Columns(TaskScope scope) => $"columns:{Scope(scope)}";
	public static string Labels(TaskScope scope) => $"labels:{Scope(scope)}";
	public static string Fields(TaskScope scope) => $"fields:{Scope(scope)}";
	public static string Tasks(TaskScope scope, TaskListFilter filter) => $"tasks:{Scope(scope)}:{filter}";
	public static string BoardPeople(Guid boardId) => $"board-people:{boardId}";
	public static string TaskPeople(Guid taskId) => $"task-people:{taskId}";
	public static string History(Guid taskId) => $"history:{taskId}";
	public static string Checklist(Guid taskId) => $"checklist:{taskId}";
	public static string Comments(Guid taskId) => $"comments:{taskId}";
	public static string Attachments(Guid taskId) => $"attachments:{taskId}";
	public static string Links(Guid taskId) => $"links:{taskId}";

	/// The personal board has no id, and all boards is a scope of its own.
	private static string Scope(TaskScope scope) => scope.AllBoards ? "all" : scope.BoardId?.ToString() ?? "personal";

	/// <summary>
	/// The server's answer, kept under <paramref name="key"/>; without a server, the kept copy, else
	/// the fallback, else the outage itself. Either way the state learns whether the server answered.
	/// </summary>
	public static async Task<T> GetAsync<T>(OfflineStore store, OfflineState state, string key, Func<Task<T>> server, Func<T>? fallback = null)
	{
		try
		{
			var fresh = await server();
			store.Set(key, fresh);
			state.ReportOnline();
			return fresh;
		}
		catch (ServerUnavailableException ex)
		{
			state.ReportOffline(ex);
			if (store.Get<T>(key) is { } kept) return kept;
			if (fallback != null) return fallback();
			throw;
		}
	}
}
