/*
 * A task's checklist item, which counts as done exactly while DoneAt is set, so clearing DoneAt
 * undoes it.
 */
namespace Raltalix.Core.Models;

public class ChecklistItem
{
    public Guid Id { get; set; }
    public Guid TaskId { get; set; }
    public string Text { get; set; } = string.Empty;
    public int Position { get; set; }
    public DateTime? DoneAt { get; set; }
    public Guid? DoneByUserId { get; set; }
    public bool IsDone => DoneAt is not null;
    public DateTime CreatedAt { get; set; }
}
