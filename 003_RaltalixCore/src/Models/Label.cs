namespace Raltalix.Core.Models;

/// <summary>
/// Rótulo de cor, opcionalmente atrelado a um quadro.
/// </summary>
public class Label
{
    public Guid Id { get; set; }
    public Guid OwnerUserId { get; set; }

    /// <summary>
    /// Null means the label is attached to no board.
    /// </summary>
    public Guid? BoardId { get; set; }

    public string Name { get; set; } = string.Empty;
    public string? Color { get; set; }
}
