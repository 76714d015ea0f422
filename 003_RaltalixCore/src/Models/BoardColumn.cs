namespace Raltalix.Core.Models;

public class BoardColumn
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    /// <summary>
    /// Nullable, so a column may exist without being tied to a board.
    /// </summary>
    public Guid? BoardId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Color { get; set; }
    /// <summary>
    /// Orders the columns on their board.
    /// </summary>
    public int Position { get; set; }
    /// <summary>
    /// Marks a column whose tasks count as finished.
    /// </summary>
    public bool IsDone { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
