using Raltalix.Core.Import;

namespace Raltalix.Core.Templates;

/// <summary>
/// A board to start from: one of Raltalix's own (BuiltIn), one's own, or one the team shares.
/// </summary>
public class BoardTemplate
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid? OwnerUserId { get; set; }
    public string? OwnerName { get; set; }
    public bool BuiltIn { get; set; }
    public bool Shared { get; set; }
    public bool CanDelete { get; set; }
    public int TaskCount { get; set; }
    public ImportedBoard Content { get; set; } = new();
}

/// <summary>Saves a board as a template, with or without its tasks.</summary>
public record SaveTemplateRequest(string Name, string Description, bool IncludeTasks, bool Share);

/// <summary>Creates a board from a template, under the name given.</summary>
public record CreateFromTemplateRequest(string Name);
