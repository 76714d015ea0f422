/*
 * Carries the parser's result; a null or empty field was absent from the typed line.
 */
using Raltalix.Core.Enums;

namespace Raltalix.Core.Services;

/// <summary>
/// What the quick-add line said after structure was pulled out of it:
/// a clean title plus the fields the sentence carried. Empty fields defer to
/// the form defaults — the parser never invents structure that wasn't typed.
/// </summary>
public record QuickTask(
    string Title,
    DateOnly? DueDate,
    TaskPriority? Priority,
    IReadOnlyList<Guid> LabelIds)
{
  /// <summary>
  /// True when the line yielded any structure beyond the title.
  /// </summary>
  public bool HasExtras => DueDate is not null || Priority is not null || LabelIds.Count > 0;
}
