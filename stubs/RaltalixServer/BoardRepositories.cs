/*
 * Stand-in for the app's API server: boards, columns, labels and fields over the in-memory store.
 * Each repository answers for the person of the request: a board they cannot see is simply not
 * found. Saving a board's columns, labels or fields replaces the whole set; items sent with an
 * empty id are new and get one here, and whatever is left out is removed (its tasks go to the
 * first column, its label or field values leave every task). A new blank board starts with the
 * default columns, as the new-board dialog promises.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public sealed class BoardRepository(Store store, ICurrentUserContext user, IClock clock) : IBoardRepository
{
    public Task<Board?> GetByIdAsync(Guid id)
    {
        lock (store.Gate)
            return Task.FromResult(store.Boards.FirstOrDefault(b => b.Id == id && store.CanSee(user.UserId, b)) is { } board
                ? store.ForViewer(board, user.UserId) : null);
    }

    public Task<List<Board>> GetAllAsync(bool includeDeleted = false)
    {
        lock (store.Gate)
            return Task.FromResult(store.Boards
                .Where(b => store.CanSee(user.UserId, b) && (includeDeleted || b.DeletedAt is null))
                .OrderBy(b => b.CreatedAt)
                .Select(b => store.ForViewer(b, user.UserId)).ToList());
    }

    /// <summary>Fills in the new board (the caller returns the same object) and gives it the default columns.</summary>
    public Task AddAsync(Board board)
    {
        lock (store.Gate)
        {
            if (board.Id == Guid.Empty) board.Id = Guid.NewGuid();
            board.OwnerUserId = user.UserId;
            board.CreatedAt = board.UpdatedAt = clock.UtcNow;
            store.Boards.Add(Store.Copy(board));
            var position = 0;
            foreach (var (name, isDone) in DefaultBoardTemplate.Columns)
                store.Columns.Add(new BoardColumn
                {
                    Id = Guid.NewGuid(), OwnerUserId = user.UserId, BoardId = board.Id, Name = name, IsDone = isDone,
                    Position = position++, CreatedAt = clock.UtcNow, UpdatedAt = clock.UtcNow,
                });
            board.OwnerName = store.User(user.UserId)?.Name ?? string.Empty;
            board.Access = AccessLevel.Owner;
        }
        return Task.CompletedTask;
    }

    public Task UpdateAsync(Board board)
    {
        lock (store.Gate)
        {
            var stored = Owned(board.Id);
            stored.Name = board.Name;
            stored.Color = board.Color;
            stored.UpdatedAt = clock.UtcNow;
        }
        return Task.CompletedTask;
    }

    public Task SoftDeleteAsync(Guid id)
    {
        lock (store.Gate)
            Owned(id).DeletedAt = clock.UtcNow;
        return Task.CompletedTask;
    }

    public Task RestoreAsync(Guid id)
    {
        lock (store.Gate)
            Owned(id).DeletedAt = null;
        return Task.CompletedTask;
    }

    /// <summary>Removes the board with everything on it; the people who lose it are its owner and those it was shared with.</summary>
    public Task<List<Guid>> DeleteAsync(Guid id)
    {
        lock (store.Gate)
        {
            var board = Owned(id);
            var taskIds = store.Tasks.Where(t => t.BoardId == id).Select(t => t.Id).ToHashSet();
            store.Tasks.RemoveAll(t => taskIds.Contains(t.Id));
            store.ChecklistItems.RemoveAll(i => taskIds.Contains(i.TaskId));
            store.Comments.RemoveAll(c => taskIds.Contains(c.TaskId));
            store.Activity.RemoveAll(e => taskIds.Contains(e.TaskId));
            store.ForgetTasks(taskIds);
            var people = store.BoardPeople(board).Select(p => p.UserId).ToList();
            store.Shares.RemoveAll(s => s.ResourceType == ShareResourceType.Board && s.ResourceId == id);
            store.Invites.RemoveAll(i => i.ResourceType == ShareResourceType.Board && i.ResourceId == id);
            store.Automations.RemoveAll(a => a.BoardId == id);
            store.Columns.RemoveAll(c => c.BoardId == id);
            store.Labels.RemoveAll(l => l.BoardId == id);
            store.Fields.RemoveAll(f => f.BoardId == id);
            store.Boards.Remove(board);
            return Task.FromResult(people);
        }
    }

    private Board Owned(Guid id) =>
        store.Boards.FirstOrDefault(b => b.Id == id && b.OwnerUserId == user.UserId)
            ?? throw new NotFoundException(L.T("Quadro não encontrado."));
}

public sealed class BoardColumnRepository(Store store, ICurrentUserContext user, IClock clock) : IBoardColumnRepository
{
    public Task<BoardColumn?> GetByIdAsync(Guid id)
    {
        lock (store.Gate)
            return Task.FromResult(Find(id) is { } column ? Store.Copy(column) : null);
    }

    public Task<List<BoardColumn>> GetByBoardAsync(Guid? boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.CanSeeBoard(user.UserId, boardId)
                ? store.ColumnsOf(boardId, user.UserId).Select(Store.Copy).ToList() : []);
    }

    public Task<List<BoardColumn>> GetByTaskAsync(Guid taskId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Tasks.FirstOrDefault(t => t.Id == taskId && store.CanSee(user.UserId, t)) is { } task
                ? store.ColumnsOf(task.BoardId, task.OwnerUserId).Select(Store.Copy).ToList() : []);
    }

    public Task<List<BoardColumn>> GetAllAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.Columns
                .Where(c => c.ArchivedAt is null && store.CanSee(user.UserId, c)
                    && (c.BoardId is null || store.Boards.Any(b => b.Id == c.BoardId && b.DeletedAt is null)))
                .OrderBy(c => c.BoardId).ThenBy(c => c.Position).Select(Store.Copy).ToList());
    }

    public Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardColumn> columns)
    {
        lock (store.Gate)
        {
            RequireBoard(boardId);
            if (columns.Count == 0)
                throw new Raltalix.Core.Exceptions.DomainException(L.T("O quadro precisa de pelo menos uma coluna."));
            var current = store.ColumnsOf(boardId, user.UserId);
            var kept = new List<BoardColumn>();
            foreach (var (sent, position) in columns.Select((c, i) => (c, i)))
            {
                var column = current.FirstOrDefault(c => c.Id == sent.Id);
                if (column is null)
                {
                    column = new BoardColumn
                    {
                        Id = sent.Id == Guid.Empty || store.Columns.Any(c => c.Id == sent.Id) ? Guid.NewGuid() : sent.Id,
                        OwnerUserId = user.UserId, BoardId = boardId, CreatedAt = clock.UtcNow,
                    };
                    store.Columns.Add(column);
                }
                column.Name = sent.Name.Trim();
                column.Color = sent.Color;
                column.Kind = sent.Kind;
                column.MaxTasks = sent.MaxTasks;
                column.Position = position;
                column.UpdatedAt = clock.UtcNow;
                kept.Add(column);
            }
            // As tarefas de uma coluna removida vão para a primeira coluna.
            foreach (var removed in current.Where(c => !kept.Contains(c)))
            {
                foreach (var task in store.Tasks.Where(t => t.ColumnId == removed.Id).OrderBy(t => t.Position).ToList())
                {
                    task.Position = store.EndOf(kept[0].Id);
                    task.ColumnId = kept[0].Id;
                    task.UpdatedAt = clock.UtcNow;
                    task.Version++;
                }
                store.Columns.Remove(removed);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>The column goes to the end of the target board with all its tasks; returns those tasks.</summary>
    public Task<List<Guid>> MoveToBoardAsync(Guid columnId, Guid? targetBoardId)
    {
        lock (store.Gate)
        {
            var column = Find(columnId) ?? throw new NotFoundException(L.T("Coluna não encontrada."));
            RequireBoard(targetBoardId);
            column.Position = store.ColumnsOf(targetBoardId, user.UserId).Select(c => c.Position + 1).DefaultIfEmpty(0).Max();
            column.BoardId = targetBoardId;
            column.UpdatedAt = clock.UtcNow;
            var tasks = store.Tasks.Where(t => t.ColumnId == columnId).ToList();
            foreach (var task in tasks)
            {
                task.BoardId = targetBoardId;
                task.UpdatedAt = clock.UtcNow;
                task.Version++;
            }
            return Task.FromResult(tasks.Select(t => t.Id).ToList());
        }
    }

    /// <summary>Counts the tasks that were archived together with the column (same moment).</summary>
    public Task<List<ArchivedColumn>> GetArchivedAsync(Guid? boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.Columns
                .Where(c => c.BoardId == boardId && c.ArchivedAt is not null && store.CanSee(user.UserId, c))
                .OrderByDescending(c => c.ArchivedAt)
                .Select(c => new ArchivedColumn(c.Id, c.Name, c.ArchivedAt!.Value,
                    store.Tasks.Count(t => t.ColumnId == c.Id && t.DeletedAt == c.ArchivedAt)))
                .ToList());
    }

    public Task<List<Guid>> ArchiveAsync(Guid columnId)
    {
        lock (store.Gate)
        {
            var column = Find(columnId) is { ArchivedAt: null } found ? found : throw new NotFoundException(L.T("Coluna não encontrada."));
            var now = clock.UtcNow;
            column.ArchivedAt = now;
            var tasks = store.Tasks.Where(t => t.ColumnId == columnId && t.DeletedAt is null).ToList();
            foreach (var task in tasks)
            {
                task.DeletedAt = now;
                task.Version++;
            }
            return Task.FromResult(tasks.Select(t => t.Id).ToList());
        }
    }

    /// <summary>Brings the column back at the end of its board, with the tasks archived along with it.</summary>
    public Task<List<Guid>> RestoreAsync(Guid columnId)
    {
        lock (store.Gate)
        {
            var column = Find(columnId) is { ArchivedAt: { } archivedAt } found ? found : throw new NotFoundException(L.T("Coluna não encontrada."));
            var tasks = store.Tasks.Where(t => t.ColumnId == columnId && t.DeletedAt == archivedAt).ToList();
            foreach (var task in tasks)
            {
                task.DeletedAt = null;
                task.Version++;
            }
            column.Position = store.ColumnsOf(column.BoardId, column.OwnerUserId).Select(c => c.Position + 1).DefaultIfEmpty(0).Max();
            column.ArchivedAt = null;
            return Task.FromResult(tasks.Select(t => t.Id).ToList());
        }
    }

    private BoardColumn? Find(Guid id) => store.Columns.FirstOrDefault(c => c.Id == id && store.CanSee(user.UserId, c));

    private void RequireBoard(Guid? boardId)
    {
        if (!store.CanSeeBoard(user.UserId, boardId))
            throw new NotFoundException(L.T("Quadro não encontrado."));
    }
}

public sealed class LabelRepository(Store store, ICurrentUserContext user) : ILabelRepository
{
    public Task<List<Label>> GetByBoardAsync(Guid? boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.CanSeeBoard(user.UserId, boardId) ? Of(boardId).Select(Store.Copy).ToList() : []);
    }

    public Task<List<Label>> GetAllAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.Labels
                .Where(l => l.BoardId is { } boardId ? store.CanSeeBoard(user.UserId, boardId) : l.OwnerUserId == user.UserId)
                .Select(Store.Copy).ToList());
    }

    /// <summary>Keeps the order sent: the board's labels are taken out and put back in that order.</summary>
    public Task SaveBoardAsync(Guid? boardId, IReadOnlyList<Label> labels)
    {
        lock (store.Gate)
        {
            if (!store.CanSeeBoard(user.UserId, boardId))
                throw new NotFoundException(L.T("Quadro não encontrado."));
            var current = Of(boardId);
            var saved = labels.Select(sent => new Label
            {
                Id = current.Any(l => l.Id == sent.Id) || sent.Id != Guid.Empty && !store.Labels.Any(l => l.Id == sent.Id)
                    ? sent.Id : Guid.NewGuid(),
                OwnerUserId = current.FirstOrDefault(l => l.Id == sent.Id)?.OwnerUserId ?? user.UserId,
                BoardId = boardId,
                Name = sent.Name.Trim(),
                Color = sent.Color,
            }).ToList();
            var gone = current.Select(l => l.Id).Except(saved.Select(l => l.Id)).ToHashSet();
            foreach (var task in store.Tasks.Where(t => t.LabelIds.Any(gone.Contains)))
                task.LabelIds.RemoveAll(gone.Contains);
            store.Labels.RemoveAll(current.Contains);
            store.Labels.AddRange(saved);
        }
        return Task.CompletedTask;
    }

    private List<Label> Of(Guid? boardId) =>
        store.Labels.Where(l => l.BoardId == boardId && (boardId is not null || l.OwnerUserId == user.UserId)).ToList();
}

public sealed class BoardFieldRepository(Store store, ICurrentUserContext user) : IBoardFieldRepository
{
    public Task<List<BoardField>> GetByBoardAsync(Guid? boardId)
    {
        lock (store.Gate)
            return Task.FromResult(store.CanSeeBoard(user.UserId, boardId) ? Of(boardId).Select(Store.Copy).ToList() : []);
    }

    public Task<List<BoardField>> GetAllAsync()
    {
        lock (store.Gate)
            return Task.FromResult(store.Fields
                .Where(f => f.BoardId is { } boardId ? store.CanSeeBoard(user.UserId, boardId) : f.OwnerUserId == user.UserId)
                .OrderBy(f => f.Position).Select(Store.Copy).ToList());
    }

    public Task SaveBoardAsync(Guid? boardId, IReadOnlyList<BoardField> fields)
    {
        lock (store.Gate)
        {
            if (!store.CanSeeBoard(user.UserId, boardId))
                throw new NotFoundException(L.T("Quadro não encontrado."));
            var current = Of(boardId);
            var saved = fields.Select((sent, position) => new BoardField
            {
                Id = current.Any(f => f.Id == sent.Id) || sent.Id != Guid.Empty && !store.Fields.Any(f => f.Id == sent.Id)
                    ? sent.Id : Guid.NewGuid(),
                OwnerUserId = current.FirstOrDefault(f => f.Id == sent.Id)?.OwnerUserId ?? user.UserId,
                BoardId = boardId,
                Name = sent.Name.Trim(),
                Type = sent.Type,
                Position = position,
                Currency = sent.Currency,
                ShowOnCard = sent.ShowOnCard,
                Options = sent.Options.Select(o => o with { Id = o.Id == Guid.Empty ? Guid.NewGuid() : o.Id, Name = o.Name.Trim() }).ToList(),
            }).ToList();
            // O valor de um campo removido sai de todas as tarefas.
            var gone = current.Select(f => f.Id).Except(saved.Select(f => f.Id)).ToList();
            foreach (var task in store.Tasks)
                foreach (var id in gone)
                    task.FieldValues.Remove(id);
            store.Fields.RemoveAll(current.Contains);
            store.Fields.AddRange(saved);
        }
        return Task.CompletedTask;
    }

    private List<BoardField> Of(Guid? boardId) =>
        store.Fields.Where(f => f.BoardId == boardId && (boardId is not null || f.OwnerUserId == user.UserId))
            .OrderBy(f => f.Position).ToList();
}
