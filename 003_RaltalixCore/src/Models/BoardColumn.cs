/*
 * Holds one board column's order, colour, kind and task limit. IsDone and IsNotes are read from
 * Kind, so Kind is their only stored state.
 */
using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

public class BoardColumn
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    public Guid? BoardId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Color { get; set; }
    public int Position { get; set; }
    public ColumnKind Kind { get; set; }
    public bool IsDone
    {
        get => Kind == ColumnKind.Done;
        // Setting false turns only a Done column back to Normal, so a Notes column stays Notes.
        set
        {
            if (value) Kind = ColumnKind.Done;
            else if (Kind == ColumnKind.Done) Kind = ColumnKind.Normal;
        }
    }
    public bool IsNotes => Kind == ColumnKind.Notes;
    /// <summary>The work-in-progress limit; null for none.</summary>
    public int? MaxTasks { get; set; }
    public DateTime? ArchivedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
