using Raltalix.Core.Models;

namespace Raltalix.Core.Api;

/// <summary>API request body for add or update operations. Carries a single checklist item label.</summary>
/// <param name="Text">The label of the checklist item.</param>
public record ChecklistItemRequest(string Text);

/// <summary>API request body for toggling a checklist item's done state.</summary>
/// <param name="Done"><c>true</c> to mark the item done, <c>false</c> to clear it.</param>
public record ChecklistDoneRequest(bool Done);

/// <summary>API request body for linking a blocking card.</summary>
/// <param name="BlockerTaskId">The id of the blocking card.</param>
public record BlockerRequest(Guid BlockerTaskId);

/// <summary>API request body for nesting a card under another card.</summary>
/// <param name="ParentTaskId">The id of the parent card.</param>
public record ParentRequest(Guid ParentTaskId);
