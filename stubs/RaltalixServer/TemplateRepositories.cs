/*
 * Stand-in for the app's API server: templates and boards built from an ImportedBoard, over the
 * in-memory store. A template is offered to its owner, and to the owner's workspace when shared.
 * An imported board is written in one go: the board, its columns (the default ones if it names
 * none), labels, fields, and the tasks with their labels, field values, checklist and comments
 * matched to those by name.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

public sealed class TemplateRepository(Store store, ICurrentUserContext user) : ITemplateRepository
{
    public Task<List<BoardTemplate>> GetAvailableAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.Templates.Where(Available).Select(ForViewer).ToList());
    }

    public Task<BoardTemplate?> GetByIdAsync(Guid id)
    {
        lock (store.Gate)
            return Task.FromResult(store.Templates.FirstOrDefault(t => t.Id == id && Available(t)) is { } template
                ? ForViewer(template) : null);
    }

    public Task AddAsync(BoardTemplate template)
    {
        lock (store.Gate)
        {
            if (template.Id == Guid.Empty) template.Id = Guid.NewGuid();
            template.OwnerUserId ??= user.UserId;
            store.Templates.Add(Store.Copy(template));
        }
        return Task.CompletedTask;
    }

    /// <summary>Only the owner deletes a template; someone it is only shared with is refused.</summary>
    public Task DeleteAsync(Guid id)
    {
        lock (store.Gate)
        {
            var template = store.Templates.FirstOrDefault(t => t.Id == id && Available(t))
                ?? throw new NotFoundException(L.T("Não encontrado."));
            if (template.OwnerUserId != user.UserId)
                throw new UnauthorizedAccessException(L.T("Você não tem permissão para isso."));
            store.Templates.Remove(template);
        }
        return Task.CompletedTask;
    }

    private bool Available(BoardTemplate template) =>
        template.BuiltIn || template.OwnerUserId == user.UserId
        || template.Shared && template.OwnerUserId is { } owner && store.TenantOf(owner) == store.TenantOf(user.UserId);

    private BoardTemplate ForViewer(BoardTemplate stored)
    {
        var template = Store.Copy(stored);
        template.OwnerName = stored.OwnerUserId is { } owner ? store.User(owner)?.Name : null;
        template.CanDelete = !stored.BuiltIn && stored.OwnerUserId == user.UserId;
        template.TaskCount = stored.Content.Tasks.Count;
        return template;
    }
}

public sealed class ImportRepository(Store store, ICurrentUserContext user, IClock clock) : IImportRepository
{
    public Task<Board> CreateAsync(ImportedBoard board) => CreateWelcomeAsync(user.UserId, board);

    public Task<Board> CreateWelcomeAsync(Guid ownerUserId, ImportedBoard imported)
    {
        lock (store.Gate)
        {
            var now = clock.UtcNow;
            var board = new Board { Id = Guid.NewGuid(), OwnerUserId = ownerUserId, Name = imported.Name.Trim(), CreatedAt = now, UpdatedAt = now };
            store.Boards.Add(board);

            var columns = (imported.Columns.Count > 0
                    ? imported.Columns
                    : DefaultBoardTemplate.Columns.Select(c => new ImportedColumn { Name = c.Name, IsDone = c.IsDone }).ToList())
                .Select((c, i) => new BoardColumn
                {
                    Id = Guid.NewGuid(), OwnerUserId = ownerUserId, BoardId = board.Id, Name = c.Name, Kind = c.Kind,
                    Color = c.Color, MaxTasks = c.MaxTasks, Position = i, CreatedAt = now, UpdatedAt = now,
                }).ToList();
            store.Columns.AddRange(columns);

            var labels = imported.Labels.Select(l => new Label
            {
                Id = Guid.NewGuid(), OwnerUserId = ownerUserId, BoardId = board.Id, Name = l.Name, Color = l.Color,
            }).ToList();
            store.Labels.AddRange(labels);

            var fields = imported.Fields.Select((f, i) => new BoardField
            {
                Id = Guid.NewGuid(), OwnerUserId = ownerUserId, BoardId = board.Id, Name = f.Name, Type = f.Type,
                Position = i, Currency = f.Currency, ShowOnCard = f.ShowOnCard,
                Options = f.Options.Select(o => new FieldOption(Guid.NewGuid(), o.Name, o.Color)).ToList(),
            }).ToList();
            store.Fields.AddRange(fields);

            foreach (var item in imported.Tasks)
            {
                var column = columns.FirstOrDefault(c => string.Equals(c.Name, item.Column, StringComparison.OrdinalIgnoreCase)) ?? columns[0];
                var task = new TaskItem
                {
                    Id = Guid.NewGuid(), OwnerUserId = ownerUserId, BoardId = board.Id, ColumnId = column.Id,
                    Title = item.Title, Description = item.Description, DueDate = item.DueDate, StartDate = item.StartDate,
                    Priority = item.Priority ?? TaskPriority.Medium, CompletedAt = column.IsDone ? now : null,
                    Position = store.EndOf(column.Id), CreatedAt = now, UpdatedAt = now, Version = 1,
                    DeletedAt = item.Archived ? now : null,
                    LabelIds = labels.Where(l => item.Labels.Contains(l.Name, StringComparer.OrdinalIgnoreCase)).Select(l => l.Id).ToList(),
                };
                // A choice field keeps the id of its option; the other kinds keep the text as it came.
                foreach (var (name, value) in item.Fields)
                    if (fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) is { } field)
                        task.FieldValues[field.Id] = field.Type == FieldType.Select
                            ? field.Options.FirstOrDefault(o => string.Equals(o.Name, value, StringComparison.OrdinalIgnoreCase))?.Id.ToString()
                            : value;
                task.FieldValues = task.FieldValues.Where(v => v.Value is not null).ToDictionary();
                store.Tasks.Add(task);

                store.ChecklistItems.AddRange(item.Checklist.Select((c, i) => new ChecklistItem
                {
                    Id = Guid.NewGuid(), TaskId = task.Id, Text = c.Text, Position = i, CreatedAt = now,
                    DoneAt = c.Done ? now : null, DoneByUserId = c.Done ? ownerUserId : null,
                }));
                store.Comments.AddRange(item.Comments.Select(c => new TaskComment
                {
                    Id = Guid.NewGuid(), TaskId = task.Id, AuthorUserId = ownerUserId, AuthorName = c.AuthorName,
                    Body = c.Text, CreatedAt = c.CreatedAt,
                }));
            }
            return Task.FromResult(store.ForViewer(board, ownerUserId));
        }
    }
}
