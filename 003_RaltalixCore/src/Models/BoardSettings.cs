namespace Raltalix.Core.Models;

/// <summary>The whole structure of a board, saved at once: name, columns, labels and fields.</summary>
public record BoardSettings(string? BoardName, List<BoardColumn> Columns, List<Label> Labels, List<BoardField>? Fields);

/// <summary>A column in the archive, with how many tasks went with it.</summary>
public record ArchivedColumn(Guid Id, string Name, DateTime ArchivedAt, int TaskCount);

/// <summary>The account's own details, as the profile shows them.</summary>
public record UserProfile(Guid Id, string Name, string Email, string? Language, DateTime? PhotoUpdatedAt);
