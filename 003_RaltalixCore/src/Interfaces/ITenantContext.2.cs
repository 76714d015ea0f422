namespace Raltalix.Core.Interfaces;

/// <summary>
/// O tenant do contexto em curso.
/// </summary>
public interface ITenantContext
{
    /// <summary>
    /// O tenant ativo.
    /// </summary>
    Guid TenantId { get; }
}
