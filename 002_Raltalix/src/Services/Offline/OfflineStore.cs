/*
 * Keeps a local copy of the server's data as JSON snapshots keyed by string, an outbox of queued
 * operations and a map from temporary to real ids, all in one Data object that is written to disk
 * as a single JSON document through AppPlatform. Every read or change of that object takes _gate.
 * Save copies the data under _gate and writes the copy under _saveGate, so disk writes happen one
 * at a time and in order. Set and UpdateAll save one second after the last change through the
 * timer, while outbox changes are saved at once. Stored data is reused only when it was recorded
 * for the same server URI.
 */
using System.Text.Json;
using Raltalix.Core.Api;

namespace Raltalix.Services.Offline;

/// JSON mirror of the server data plus an outbox of writes waiting for a connection.
public class OfflineStore
{
	private static readonly JsonSerializerOptions Json = ApiJson.Options;
	private readonly object _gate = new();
	/// <summary>
	/// Save and Clear both take _saveGate before _gate, so the two locks are always taken in the
	/// same order.
	/// </summary>
	private readonly object _saveGate = new();
	private readonly string _server;
	/// <summary>
	/// Created without a due time, so it fires only when ScheduleSave arms it.
	/// </summary>
	private readonly Timer _saveTimer;
	private Data _data;

	public OfflineStore(Uri server)
	{
		_server = server.AbsoluteUri;
		// Data stored for another server is ignored, and the file is replaced with the empty data
		// at the next save.
		_data = Load() is { Server: var server2 } stored && server2 == _server ? stored : new Data { Server = _server };
		_saveTimer = new Timer(_ => Save());
	}

	/// Whether data for this server is stored.
	public static bool HasData(Uri server)
	{
		try
		{
			var raw = AppPlatform.ReadOffline();
			// True only when the file parses, names this server and holds at least one snapshot; a
			// queued outbox alone does not count.
			return raw != null && JsonSerializer.Deserialize<Data>(raw, Json) is { Server: var s, Entries.Count: > 0 } && s == server.AbsoluteUri;
		}
		catch (JsonException)
		{
			return false;
		}
	}

	public DateTime? SavedAt => _data.SavedAt;

	public T? Get<T>(string key)
	{
		lock (_gate)
			return _data.Entries.TryGetValue(key, out var value) ? value.Deserialize<T>(Json) : default;
	}

	public void Set<T>(string key, T value)
	{
		var element = JsonSerializer.SerializeToElement(value, Json);
		lock (_gate)
		{
			// SavedAt is refreshed before the equality check, so an unchanged value still updates
			// it in memory, and it reaches disk with the next save.
			_data.SavedAt = DateTime.UtcNow;
			// An identical snapshot returns early, so no save is scheduled.
			if (_data.Entries.TryGetValue(key, out var current) && JsonElement.DeepEquals(current, element))
				return;
			_data.Entries[key] = element;
		}
		ScheduleSave();
	}

	/// Keys under a prefix, skipping entries stored as null.
	public List<string> Keys(string prefix)
	{
		lock (_gate)
			return _data.Entries.Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal) && e.Value.ValueKind != JsonValueKind.Null).Select(e => e.Key).ToList();
	}

	/// Reads, transforms and writes back every snapshot under a prefix - one pass instead
	/// of N Get+Set round-trips when the same change applies to all of them.
	public void UpdateAll<T>(string prefix, Func<T, T> change) => UpdateAll<T>(prefix, (_, value) => change(value));

	/// Same as above, with the stored key, to replay per-entity operations (e.g.
	/// restoring a task back into the same project it left or entered).
	public void UpdateAll<T>(string prefix, Func<string, T, T> change)
	{
		lock (_gate)
		{
			// The keys are copied first because the loop assigns into the same dictionary; entries
			// that deserialize to null are left as they are.
			foreach (var key in _data.Entries.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
			{
				var value = _data.Entries[key].Deserialize<T>(Json);
				if (value != null)
					_data.Entries[key] = JsonSerializer.SerializeToElement(change(key, value), Json);
			}
		}
		// Scheduled even when no key matched the prefix.
		ScheduleSave();
	}

	public List<T> GetAll<T>(string prefix)
	{
		lock (_gate)
			return _data.Entries.Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal)).Select(e => e.Value.Deserialize<T>(Json)).OfType<T>().ToList();
	}

	public bool IsPending(Guid id)
	{
		lock (_gate)
			return _data.Outbox.Any(o => o.Kind == OfflineOperationKind.CreateTask && o.TaskId == id ||
				o.Kind is OfflineOperationKind.ChecklistAdd or OfflineOperationKind.CommentAdd && o.ItemId == id ||
				o.Kind == OfflineOperationKind.CommentWithFiles && !o.Done && o.ItemId == id);
	}

	/// Removes queued operations matching a predicate; returns them so the
	/// caller can undo what they did to the cached snapshots.
	public List<OfflineOperation> RemoveWhere(Func<OfflineOperation, bool> match)
	{
		List<OfflineOperation> removed;
		lock (_gate)
		{
			removed = _data.Outbox.Where(match).ToList();
			// Removed by Id, so copies of an operation are removed as well as the instance that
			// matched.
			_data.Outbox.RemoveAll(o => removed.Any(r => r.Id == o.Id));
		}
		// Attached files are deleted outside the lock, and the store is saved only when something
		// was removed.
		foreach (var operation in removed)
			OfflineFiles.Delete(operation.Files);
		if (removed.Count > 0)
			Save();
		return removed;
	}

	/// Edits the first queued operation matching `match`; true when there was one.
	public bool UpdateFirst(Func<OfflineOperation, bool> match, Action<OfflineOperation> change)
	{
		lock (_gate)
		{
			var operation = _data.Outbox.FirstOrDefault(match);
			if (operation == null)
				return false;
			// The edit runs inside the lock so that no other thread reads a half-changed
			// operation.
			change(operation);
		}
		Save();
		return true;
	}

	public IReadOnlyList<OfflineOperation> Outbox
	{
		// Callers get a copy, so they can iterate while the outbox changes.
		get { lock (_gate) return _data.Outbox.ToList(); }
	}

	public void Enqueue(OfflineOperation operation)
	{
		lock (_gate) _data.Outbox.Add(operation);
		// Saved at once rather than through the timer, so a queued write survives an early exit.
		Save();
	}

	public void Remove(OfflineOperation operation)
	{
		List<OfflineOperation> removed;
		lock (_gate)
		{
			removed = _data.Outbox.Where(o => o.Id == operation.Id).ToList();
			_data.Outbox.RemoveAll(o => o.Id == operation.Id);
		}
		foreach (var op in removed)
			OfflineFiles.Delete(op.Files);
		Save();
	}

	/// A task created offline got its real Id; remember the mapping and repoint
	/// the operations still in the outbox.
	public void Replace(Guid temporary, Guid real)
	{
		lock (_gate)
		{
			// The mapping outlives the outbox so Resolve can still translate the temporary id, for
			// example one held by a view opened before the task was created on the server.
			_data.Replaced[temporary] = real;
			foreach (var op in _data.Outbox)
			{
				if (op.TaskId == temporary)
					op.TaskId = real;
				if (op.ItemId == temporary)
					op.ItemId = real;
			}
		}
		Save();
	}

	public Guid Resolve(Guid id)
	{
		lock (_gate)
			return _data.Replaced.GetValueOrDefault(id, id);
	}

	public void Clear()
	{
		lock (_saveGate)
		{
			lock (_gate)
				_data = new Data { Server = _server };
			OfflineFiles.DeleteAll();
			// Stops a debounced save; one already waiting on _saveGate then writes the new empty
			// data.
			_saveTimer.Change(Timeout.Infinite, Timeout.Infinite);
			try
			{
				// Writing null erases the stored copy; I/O and permission errors are ignored.
				AppPlatform.WriteOffline(null);
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
			{
			}
		}
	}

	/// <summary>
	/// Each call pushes the save back, so a burst of changes is written once, a second after the
	/// last one.
	/// </summary>
	private void ScheduleSave() => _saveTimer.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);

	// Every write goes through the same serializer and file independently; the
	// lock makes writes reach disk in the order they left memory.
	public void Save()
	{
		lock (_saveGate)
		{
			Data snapshot;
			string json;
			lock (_gate)
			{
				snapshot = new Data { Server = _data.Server, Entries = new Dictionary<string, JsonElement>(_data.Entries), Outbox = _data.Outbox.ToList(), Replaced = new Dictionary<Guid, Guid>(_data.Replaced), SavedAt = _data.SavedAt };
				json = JsonSerializer.Serialize(snapshot, Json);
			}
			try
			{
				AppPlatform.WriteOffline(json);
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
			{
				// The data stays in memory, and the next save writes it again.
				ErrorLog.Write("Falha ao guardar os dados para usar sem internet", ex);
			}
		}
	}

	private static Data? Load()
	{
		try
		{
			var raw = AppPlatform.ReadOffline();
			// Null when nothing is stored or the file can't be read, and the constructor then
			// starts with empty data.
			return raw == null ? null : JsonSerializer.Deserialize<Data>(raw, Json);
		}
		catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
		{
			ErrorLog.Write("Falha ao ler os dados guardados para usar sem internet", ex);
			return null;
		}
	}

	private sealed class Data
	{
		public string Server { get; set; } = string.Empty;
		public Dictionary<string, JsonElement> Entries { get; set; } = [];
		public List<OfflineOperation> Outbox { get; set; } = [];
		public Dictionary<Guid, Guid> Replaced { get; set; } = [];
		public DateTime? SavedAt { get; set; }
	}
}
