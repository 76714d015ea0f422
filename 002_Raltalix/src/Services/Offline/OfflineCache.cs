/*
 * Typed lookups into the snapshot store, plus per-task draft storage that reports when a task
 * gains or loses drafts. Each reader asks OfflineStore for one dataset under a key built by
 * OfflineRead and hands the nullable result back unchanged, so callers must handle a dataset the
 * store has nothing for. Drafts live under keys shaped draft:kind:taskId, and SaveDraft, HasDraft
 * and TasksWithDrafts all depend on that layout. TasksWithDrafts takes the text after the last
 * colon of each listed key as the task id, skips keys that do not parse, and collapses a task with
 * both kinds of draft into one set entry.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Services.Offline;

/// <summary>
/// Read helpers over the snapshot cache. Each reader deserializes one dataset
/// from the store, keyed through OfflineRead.
/// </summary>
public sealed class OfflineCache
{
    private readonly OfflineStore _store;
    public OfflineCache(OfflineStore store) { _store = store; }

    /// <summary>
    /// Boards and colleagues take no board, task or filter, so they read fixed keys instead of an
    /// OfflineRead builder.
    /// </summary>
    public List<Board>? Boards() => _store.Get<List<Board>>("boards");
    /// <summary>
    /// Columns, labels and fields are stored once per scope, so data cached for one scope never
    /// answers a read for another.
    /// </summary>
    public List<BoardColumn>? Columns(TaskScope scope) => _store.Get<List<BoardColumn>>(OfflineRead.Columns(scope));
    public List<Label>? Labels(TaskScope scope)        => _store.Get<List<Label>>(OfflineRead.Labels(scope));
    public List<BoardField>? Fields(TaskScope scope)   => _store.Get<List<BoardField>>(OfflineRead.Fields(scope));

    // Tasks are cached independently per filter.
    public List<TaskItem>? Tasks(TaskScope scope, TaskListFilter filter)
        => _store.Get<List<TaskItem>>(OfflineRead.Tasks(scope, filter));

    public List<TaskPerson>? BoardPeople(Guid boardId) => _store.Get<List<TaskPerson>>(OfflineRead.BoardPeople(boardId));
    public List<Person>? Colleagues() => _store.Get<List<Person>>("colleagues");
    public List<TaskPerson>? TaskPeople(Guid taskId) => _store.Get<List<TaskPerson>>(OfflineRead.TaskPeople(taskId));
    public List<ActivityLogEntry>? History(Guid taskId)       => _store.Get<List<ActivityLogEntry>>(OfflineRead.History(taskId));
    public List<ChecklistItem>? Checklist(Guid taskId)   => _store.Get<List<ChecklistItem>>(OfflineRead.Checklist(taskId));
    public List<TaskComment>? Comments(Guid taskId)      => _store.Get<List<TaskComment>>(OfflineRead.Comments(taskId));
    /// <summary>
    /// RememberAttachments writes to this same key, so its list fully replaces whatever this reader
    /// returned before.
    /// </summary>
    public List<TaskAttachment>? Attachments(Guid taskId)=> _store.Get<List<TaskAttachment>>(OfflineRead.Attachments(taskId));
    public TaskLinks? Links(Guid taskId)                 => _store.Get<TaskLinks>(OfflineRead.Links(taskId));

    /// <summary>The stored work in progress for one kind of text on a task —
    /// "comment" or "description".</summary>
    public string? Draft(string kind, Guid taskId)
        => _store.Get<string>($"draft:{kind}:{taskId}");

    /// <summary>Store (or, with blank text, clear) one draft.</summary>
    public void SaveDraft(string kind, Guid taskId, string text)
    {
        // Writes that don't change whether the task has drafts stay silent.
        bool before = HasDraft(taskId);
        // Whitespace-only text counts as blank and is stored as null, so saving "  " clears the
        // draft exactly as saving "" does.
        _store.Set($"draft:{kind}:{taskId}", string.IsNullOrWhiteSpace(text) ? null : text);
        // HasDraft is checked before and after the write so the event fires only on a real change,
        // and the new state is simply the opposite of before. Example: a task holds only a comment
        // draft, and clearing its description leaves HasDraft true both times, so nothing fires;
        // clearing the comment then turns true into false, so DraftChanged runs at once with
        // (taskId, false).
        if (HasDraft(taskId) != before) DraftChanged?.Invoke(taskId, !before);
    }

    /// <summary>True when any text bound for this task is sitting unsaved.</summary>
    public bool HasDraft(Guid taskId)
        => Draft("comment", taskId) != null || Draft("description", taskId) != null;

    /// <summary>Every task holding at least one draft.</summary>
    public HashSet<Guid> TasksWithDrafts()
        => _store.Keys("draft:").Select(key =>
            Guid.TryParse(key[(key.LastIndexOf(':') + 1)..], out var id) ? id : Guid.Empty)
            .Where(id => id != Guid.Empty).ToHashSet();

    /// <summary>Fired when a task starts or stops having drafts. The flag says
    /// which way it went: true when the task now has a draft.</summary>
    public event Action<Guid, bool>? DraftChanged;

    /// <summary>
    /// Store the given attachments for a task, replacing what was cached.
    /// </summary>
    public void RememberAttachments(Guid taskId, List<TaskAttachment> attachments)
        => _store.Set(OfflineRead.Attachments(taskId), attachments);
}
