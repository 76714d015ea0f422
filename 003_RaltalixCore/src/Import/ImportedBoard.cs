/*
 * Holds a board read from another system before it becomes the app's own model. An importer fills
 * Name, Source, Tasks and Warnings, and helpers such as FillFromTasks and TypeExtraFields fill the
 * rest from the tasks.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Import;

/// <summary>Modelo intermediário de um quadro importado de outro sistema.</summary>
public class ImportedBoard
{
    public ImportSource Source { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<ImportedColumn> Columns { get; set; } = [];
    public List<ImportedLabel> Labels { get; set; } = [];
    public List<ImportedTask> Tasks { get; set; } = [];
    /// <summary>
    /// Board-level definitions of custom fields; each task's values sit in ImportedTask.Fields
    /// keyed by field name.
    /// </summary>
    public List<ImportedField> Fields { get; set; } = [];
    /// <summary>Avisos para o usuário: o que não coube no nosso modelo ou o que ficou de fora.</summary>
    public List<string> Warnings { get; set; } = [];
}

public class ImportedColumn
{
    public string Name { get; set; } = string.Empty;
    public bool IsDone { get; set; }
}

public class ImportedLabel
{
    public string Name { get; set; } = string.Empty;
    public string? Color { get; set; }
}

public class ImportedTask
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// The column is held by name, not as a reference into Columns.
    /// </summary>
    public string? Column { get; set; }
    public DateOnly? DueDate { get; set; }
    /// <summary>
    /// The CSV importer also falls back to Medium when the priority cell is missing or not
    /// understood.
    /// </summary>
    public TaskPriority Priority { get; set; } = TaskPriority.Medium;
    public bool Archived { get; set; }
    public List<string> Labels { get; set; } = [];
    public List<ImportedChecklistItem> Checklist { get; set; } = [];
    public List<ImportedComment> Comments { get; set; } = [];
    /// <summary>
    /// Maps a custom field name to its raw text value; the CSV importer stores trimmed header names
    /// and trimmed cell text.
    /// </summary>
    public Dictionary<string, string> Fields { get; set; } = [];
}

public class ImportedField
{
    public string Name { get; set; } = string.Empty;
    public FieldType Type { get; set; }
    public List<ImportedOption> Options { get; set; } = [];
    public string? Currency { get; set; }
    public bool ShowOnCard { get; set; }
}
