using Raltalix.Core.Import;

namespace Raltalix.Core.Templates;

/// <summary>
/// A request to create a new template.
/// </summary>
/// <param name="Name">The name of the template.</param>
/// <param name="Description">A description of the template.</param>
/// <param name="Share">Whether to share the template.</param>
/// <param name="Content">The board content used to seed the template.</param>
public record NewTemplateRequest(string Name, string Description, bool Share, ImportedBoard Content);
