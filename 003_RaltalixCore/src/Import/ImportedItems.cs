namespace Raltalix.Core.Import;

// As peças pequenas de um ImportedTask/ImportedField (ImportModel.cs).

/// <summary>Um item da checklist de uma tarefa importada, já marcado ou não.</summary>
public record ImportedChecklistItem(string Text, bool Done);

/// <summary>Uma opção de um campo de lista (<see cref="Raltalix.Core.Models.FieldType.Select"/>); a cor é um hex ou null.</summary>
public record ImportedOption(string Name, string? Color);

/// <summary>
/// A comment carried over from the source tool. The author is only a name: the people of the
/// other tool are not accounts here, so the comment is kept as text with who wrote it and when.
/// </summary>
public record ImportedComment(string AuthorName, string Text, DateTime CreatedAt);
