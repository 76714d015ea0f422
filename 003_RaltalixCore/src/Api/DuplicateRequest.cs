using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>API request body for duplicating a card. Supplies the target column id.</summary>
/// <param name="ColumnId">The target column for the duplicated card.</param>
public record DuplicateRequest(Guid ColumnId);
