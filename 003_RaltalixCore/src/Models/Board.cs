using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

/// <summary>
/// A board as returned to one viewer: the access level and owner name depend on who asked.
/// </summary>
public class Board
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>Whose board this is, for whoever can see several of them.</summary>
    public string OwnerName { get; set; } = string.Empty;
    public string? Color { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    /// <summary>Not null while in the trash.</summary>
    public DateTime? DeletedAt { get; set; }
    /// <summary>How whoever asked may use this board.</summary>
    public AccessLevel Access { get; set; }
}
