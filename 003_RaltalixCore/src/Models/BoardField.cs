using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

/// <summary>One option of a board field.</summary>
public record FieldOption(Guid Id, string Name, string? Color);

/// <summary>
/// A custom field defined on a board; its options apply to choice-type fields.
/// </summary>
public class BoardField
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    /// <summary>
    /// Nullable, so a field may exist without being tied to a board.
    /// </summary>
    public Guid? BoardId { get; set; }
    public string Name { get; set; } = string.Empty;
    public FieldType Type { get; set; }
    public int Position { get; set; }
    /// <summary>For a currency only, shown next to the amount.</summary>
    public string? Currency { get; set; }
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<FieldOption> Options { get; set; } = new();
    /// <summary>
    /// Whether the value is shown on the task's card as well as in its details.
    /// </summary>
    public bool ShowOnCard { get; set; }
}
