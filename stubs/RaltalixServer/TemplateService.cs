/*
 * Stand-in for the app's API server: templates, as ITemplateService describes them. A template
 * holds an ImportedBoard, so a board made from one goes through the same import repository as an
 * imported file, after the plan's board limit is checked. Saving a board as a template writes its
 * columns, labels and fields, and its open and archived tasks when asked, into that same shape.
 */
using Raltalix.Core.Exceptions;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

public sealed class TemplateService(
    ITemplateRepository templates,
    IImportRepository imports,
    IBoardRepository boards,
    IBoardColumnRepository columns,
    ILabelRepository labels,
    IBoardFieldRepository fields,
    ITaskRepository tasks,
    PlanService plans,
    IChangeFeed changeFeed,
    Store store) : ITemplateService
{
    public Task<List<BoardTemplate>> GetAllAsync() => templates.GetAvailableAsync();

    public async Task<Board> CreateBoardAsync(Guid templateId, string name)
    {
        var template = await templates.GetByIdAsync(templateId) ?? throw new NotFoundException(L.T("Não encontrado."));
        await plans.RequireNewBoardAsync();
        var content = Store.Copy(template.Content);
        content.Name = string.IsNullOrWhiteSpace(name) ? template.Name : name.Trim();
        var board = await imports.CreateAsync(content);
        await changeFeed.BoardChangedAsync(board.Id);
        return board;
    }

    public async Task<BoardTemplate> SaveFromBoardAsync(Guid boardId, SaveTemplateRequest request)
    {
        var name = RequireName(request.Name);
        var board = await boards.GetByIdAsync(boardId) ?? throw new NotFoundException(L.T("Quadro não encontrado."));
        var boardColumns = await columns.GetByBoardAsync(boardId);
        var boardLabels = await labels.GetByBoardAsync(boardId);
        var boardFields = await fields.GetByBoardAsync(boardId);
        var content = new ImportedBoard
        {
            Source = ImportSource.Template,
            Name = board.Name,
            Columns = boardColumns.Select(c => new ImportedColumn { Name = c.Name, Kind = c.Kind, Color = c.Color, MaxTasks = c.MaxTasks }).ToList(),
            Labels = boardLabels.Select(l => new ImportedLabel { Name = l.Name, Color = l.Color }).ToList(),
            Fields = boardFields.Select(f => new ImportedField
            {
                Name = f.Name, Type = f.Type, Currency = f.Currency, ShowOnCard = f.ShowOnCard,
                Options = f.Options.Select(o => new ImportedOption(o.Name, o.Color)).ToList(),
            }).ToList(),
        };
        if (request.IncludeTasks)
            foreach (var task in await tasks.GetByScopeAsync(TaskScope.Board(boardId), includeDeleted: true))
                content.Tasks.Add(new ImportedTask
                {
                    Title = task.Title,
                    Description = task.Description,
                    Column = boardColumns.FirstOrDefault(c => c.Id == task.ColumnId)?.Name,
                    Labels = boardLabels.Where(l => task.LabelIds.Contains(l.Id)).Select(l => l.Name).ToList(),
                    DueDate = task.DueDate,
                    StartDate = task.StartDate,
                    Priority = task.Priority,
                    Archived = task.DeletedAt is not null,
                    Checklist = Checklist(task.Id),
                    Fields = boardFields
                        .Where(f => task.FieldValues.GetValueOrDefault(f.Id) is not null)
                        .ToDictionary(f => f.Name, f => f.Type == FieldType.Select
                            ? f.Options.FirstOrDefault(o => o.Id.ToString() == task.FieldValues[f.Id])?.Name ?? string.Empty
                            : task.FieldValues[f.Id]!),
                });
        return await AddAsync(name, request.Description, request.Share, content);
    }

    public Task<BoardTemplate> CreateAsync(NewTemplateRequest request)
    {
        var name = RequireName(request.Name);
        var content = request.Content ?? new ImportedBoard();
        content.Source = ImportSource.Template;
        if (string.IsNullOrWhiteSpace(content.Name))
            content.Name = name;
        return AddAsync(name, request.Description, request.Share, content);
    }

    public Task DeleteAsync(Guid templateId) => templates.DeleteAsync(templateId);

    private async Task<BoardTemplate> AddAsync(string name, string? description, bool share, ImportedBoard content)
    {
        var template = new BoardTemplate
        {
            Name = name,
            Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim(),
            Shared = share,
            Content = content,
        };
        await templates.AddAsync(template);
        return (await templates.GetByIdAsync(template.Id))!;
    }

    private List<ImportedChecklistItem> Checklist(Guid taskId)
    {
        lock (store.Gate)
            return store.ChecklistItems.Where(i => i.TaskId == taskId).OrderBy(i => i.Position)
                .Select(i => new ImportedChecklistItem(i.Text, i.DoneAt is not null)).ToList();
    }

    private static string RequireName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? throw new DomainException(L.T("O modelo precisa de nome.")) : name.Trim();
}
