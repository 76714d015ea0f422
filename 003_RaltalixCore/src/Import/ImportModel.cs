namespace Raltalix.Core.Import;

using Raltalix.Core.Enums;
using Raltalix.Core.Models;

// O quadro do arquivo de um exportar, em memória, antes de virar um BoardModel
// (importação.md § 5). É gravado por um único IBoardRepository.CreateImportedAsync:
// sem pedido à API no meio de um quadro pela metade.
public class ImportedBoard
{
    public ImportSource Source { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<ImportedColumn> Columns { get; set; } = [];
    public List<ImportedLabel> Labels { get; set; } = [];
    public List<ImportedTask> Tasks { get; set; } = [];
    public List<ImportedField> Fields { get; set; } = [];
    // O que ficou de fora: avisado na tela de importação.
    public List<string> Warnings { get; set; } = [];
}

public class ImportedColumn
{
    public string Name { get; set; } = string.Empty;
    public ColumnKind Kind { get; set; }

    public bool IsDone
    {
        get => Kind == ColumnKind.Done;
        set
        {
            if (value) Kind = ColumnKind.Done;
            else if (Kind == ColumnKind.Done) Kind = ColumnKind.Normal;
        }
    }
    public string? Color { get; set; }
    public int? MaxTasks { get; set; }
}
public class ImportedLabel { public string Name { get; set; } = string.Empty; public string? Color { get; set; } }

public class ImportedTask
{
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Column { get; set; }
    public List<string> Labels { get; set; } = [];
    public DateOnly? DueDate { get; set; }
    public DateOnly? StartDate { get; set; }
    public TaskPriority? Priority { get; set; }
    public List<ImportedChecklistItem> Checklist { get; set; } = [];
    public List<ImportedComment> Comments { get; set; } = [];
    // Campos extras -> valor, em texto (o tipo sai de ImportedField).
    public Dictionary<string, string> Fields { get; set; } = [];
    public bool Archived { get; set; }
}

public class ImportedField
{
    public string Name { get; set; } = string.Empty;
    public FieldType Type { get; set; }
    public List<ImportedOption> Options { get; set; } = [];
    public string? Currency { get; set; }
    public bool ShowOnCard { get; set; }
}
