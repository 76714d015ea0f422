namespace Raltalix.Core.Services;

using Raltalix.Core.Enums;

/// <summary>
/// S4.1 (P6.3) — Transport DTO for task updates.
/// Replaces the 11-positional-arg shape of
/// <c>TaskEntryService.UpdateTask(...)</c> with a single immutable record so
/// callers name each change and the compiler enforces "all changes go through
/// this DTO" — which is how QA enforces the Changelog through-line (every user
/// edit writes exactly one <c>ChangelogEntry</c>).
///
/// Semantics: <b>Replace</b>. A <c>null</c> field means "clear this value",
/// not "leave alone". Unrelated code (for example <c>SnoozeTask</c>) should not
/// call <c>UpdateTask</c> at all — this DTO is for full-edit flows. Fields are
/// nullable by type because <c>Task.DueDate</c>, <c>BoardId</c>, and
/// <c>Recurrence</c> are themselves nullable on the domain.
/// </summary>
/// <param name="Title">Non-null; callers must send the full title, not a patch.</param>
/// <param name="DueDate">Null clears the due date; a value sets it.</param>
/// <param name="Priority">Non-null on a full-edit flow; nullable for parity with AddTask.</param>
/// <param name="BoardId">Null keeps the task loose (no board); a Guid reassigns.</param>
/// <param name="LabelIds">
/// Full replacement set. Empty set clears all labels; do NOT pass <c>null</c>
/// to mean "leave labels alone" — that was the old positional overload's bug.
/// </param>
/// <param name="ExpectedVersion">
/// Optimistic concurrency — SaveChanges rejects with <c>DbUpdateConcurrencyException</c>
/// when the in-memory OriginalEntity.Version does not match. Null opts out for
/// legacy callers that have not yet wired the read-before-write column.
/// </param>
/// <param name="Recurrence">
/// P6.6 (S-11 / P2.8) — optional recurrence. Null clears the existing rule (the
/// next completion stops generating). Non-null replaces it with the new
/// <c>RecurrenceDefinition</c> payload. The caller is responsible for the UX
/// prompt asking "apply to this only, all future, or all past".
/// The current value still drives the baseline due-date calculation.
/// </param>
/// <param name="Description">P6.21 — optional task-level markdown description. Null / whitespace means "no description".</param>
/// <param name="FieldValues">P6.22 — optional per-task custom field values. Null means leave values alone.</param>
/// <param name="StartDate">P6.52 (B-17) — optional planned start date. Null clears the value; a value sets it. Must not be after DueDate.</param>
public record TaskChanges(
    string Title,
    DateOnly? DueDate,
    TaskPriority? Priority,
    Guid? BoardId,
    IReadOnlyCollection<Guid> LabelIds,
    long? ExpectedVersion = null,
    TaskRecurrence? Recurrence = null,
    string? Description = null,
    IReadOnlyDictionary<Guid, string>? FieldValues = null,
    DateOnly? StartDate = null);
