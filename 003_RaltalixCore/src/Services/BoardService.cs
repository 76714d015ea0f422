/*
 * Coordinates board structure and lifecycle changes: every write goes through the unit of work,
 * then announces the affected board or members on the change feed. Column moves, archives and
 * restores act on all of a column's tasks and log one history entry per returned task id. Saving
 * structure is the most involved path: when webhooks are configured, it reads the current columns,
 * labels and fields before saving, then diffs them against the new settings to publish additions
 * and changes. The personal board (a null board id) keeps its name on the user record, not on a
 * board row.
 */
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Integrations;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Services;

/// <summary>
/// Estrutura do quadro: colunas e etiquetas (renomear, cor, reordenar).
/// </summary>
public class BoardService : IBoardService
{
    private readonly IBoardColumnRepository _columns;
    private readonly ILabelRepository _labels;
    private readonly IBoardRepository _boards;
    private readonly IActivityLogRepository _activityLog;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IChangeFeed _changeFeed;
    private readonly IBoardFieldRepository _fields;
    private readonly PlanService _plans;
    private readonly IUserRepository _users;
    private readonly ICurrentUserContext _currentUser;
    /// <summary>
    /// Optional; when null, no webhook events are published and SaveAsync skips reading the
    /// before-save snapshot.
    /// </summary>
    private readonly IWebhookOutbox? _webhooks;

    public BoardService(
        IBoardColumnRepository columns,
        ILabelRepository labels,
        IBoardRepository boards,
        IActivityLogRepository activityLog,
        IUnitOfWork unitOfWork,
        IChangeFeed changeFeed,
        IBoardFieldRepository fields,
        PlanService plans,
        IUserRepository users,
        ICurrentUserContext currentUser,
        IWebhookOutbox? webhooks = null)
    {
        _columns = columns;
        _labels = labels;
        _boards = boards;
        _activityLog = activityLog;
        _unitOfWork = unitOfWork;
        _changeFeed = changeFeed;
        _fields = fields;
        _plans = plans;
        _users = users;
        _currentUser = currentUser;
        _webhooks = webhooks;
    }

    public async Task<Board> CreateBoardAsync(string name)
    {
        // The name is validated before the plan check, so a blank name raises before the plan is
        // consulted or anything is stored.
        var board = new Board { Name = RequireBoardName(name) };
        await _plans.RequireNewBoardAsync();
        await _boards.AddAsync(board);
        await _changeFeed.BoardChangedAsync(board.Id);
        return board;
    }

    /// <summary>
    /// Salva a estrutura de um quadro (<paramref name="boardId"/> nulo = o pessoal):
    /// colunas, etiquetas, campos e o nome do quadro.
    /// </summary>
    public Task SaveAsync(Guid? boardId, BoardSettings settings) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The snapshot must be read before the saves below, or the diff would compare the new
            // state with itself. For the personal board, or with no webhooks, this is the default
            // tuple, whose Columns is null.
            var before = boardId is { } existing && _webhooks is not null
                ? (Columns: await _columns.GetByBoardAsync(existing),
                   Labels: await _labels.GetByBoardAsync(existing),
                   Fields: await _fields.GetByBoardAsync(existing))
                : default;

            await _columns.SaveBoardAsync(boardId, settings.Columns);
            await _labels.SaveBoardAsync(boardId, settings.Labels);
            if (settings.Fields is not null)
                await _fields.SaveBoardAsync(boardId, settings.Fields);
            await _changeFeed.BoardChangedAsync(boardId);
            // The null check on before.Columns skips the diff whenever no snapshot was taken, so
            // the personal board never publishes structure webhooks.
            if (boardId is { } bid && _webhooks is not null && before.Columns is not null)
                await PublishStructureAsync(bid, before.Columns!, before.Labels!, before.Fields!, settings);

            // A null BoardName leaves the personal name as it is; a blank one is stored as null,
            // and any other value is trimmed.
            if (boardId is not { } change)
            {
                // Pessoal: o nome do quadro pessoal vive no usuário.
                if (settings.BoardName is { } personalName)
                    await _users.SetPersonalBoardNameAsync(
                        _currentUser.UserId,
                        string.IsNullOrWhiteSpace(personalName) ? null : personalName.Trim());
                return;
            }

            var board = await _boards.GetByIdAsync(change)
                ?? throw new DomainException(L.T("Quadro não encontrado."));
            // Unlike the personal case, a shared board needs a non-blank name on every save; a
            // null or blank BoardName raises DomainException here.
            var boardName = RequireBoardName(settings.BoardName);
            // The update is written only when the trimmed name differs from the stored name.
            if (board.Name != boardName)
            {
                board.Name = boardName;
                await _boards.UpdateAsync(board);
            }
        });

    /// <summary>
    /// Move uma coluna para outro quadro carregando todas as tarefas dela
    /// (<paramref name="targetBoardId"/> nulo = o pessoal).
    /// </summary>
    public Task MoveColumnAsync(Guid columnId, Guid? targetBoardId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var column = await _columns.GetByIdAsync(columnId)
                ?? throw new DomainException(L.T("Coluna não encontrada."));
            // The target is resolved before anything moves, so a missing target board raises
            // before the move. For the personal board, the history text uses the localized
            // personal-board label.
            var targetName = targetBoardId is { } tb
                ? (await _boards.GetByIdAsync(tb))?.Name
                    ?? throw new DomainException(L.T("Quadro de destino não encontrado."))
                : L.T("Meu Quadro");

            // Returns the ids of the tasks carried with the column; each one gets its own history
            // entry.
            var taskIds = await _columns.MoveToBoardAsync(columnId, targetBoardId);
            foreach (var taskId in taskIds)
                await _activityLog.AddAsync(new ActivityLogEntry
                {
                    TaskId = taskId,
                    EventType = "BoardChanged",
                    Description = L.T("Movida para {0} junto com a coluna {1}", targetName, column.Name)
                });

            // column was loaded before the move, so its BoardId is still the source board; both
            // source and target are announced.
            await _changeFeed.BoardChangedAsync(column.BoardId);
            await _changeFeed.BoardChangedAsync(targetBoardId);
        });

    /// <summary>Arquiva a coluna e todo o conteúdo dela.</summary>
    public Task<int> ArchiveColumnAsync(Guid columnId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var column = await _columns.GetByIdAsync(columnId)
                ?? throw new DomainException(L.T("Coluna não encontrada."));
            // The returned ids drive the per-task history and webhooks, and their count is the
            // method's result.
            var taskIds = await _columns.ArchiveAsync(columnId);
            foreach (var taskId in taskIds)
            {
                await _activityLog.AddAsync(new ActivityLogEntry
                {
                    TaskId = taskId,
                    EventType = "Archived",
                    Description = L.T("Arquivada junto com a coluna {0}", column.Name)
                });
                if (_webhooks is not null)
                    await _webhooks.PublishAsync(taskId, WebhookEvent.TaskArchived);
            }
            await _changeFeed.BoardChangedAsync(column.BoardId);
            return taskIds.Count;
        });

    /// <summary>Restaura a coluna e todo o conteúdo dela.</summary>
    public Task<int> RestoreColumnAsync(Guid columnId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            var column = await _columns.GetByIdAsync(columnId)
                ?? throw new DomainException(L.T("Coluna não encontrada."));
            // Mirrors ArchiveColumnAsync: one Restored entry per returned task, a TaskRestored
            // webhook when configured, and the count as the result.
            var taskIds = await _columns.RestoreAsync(columnId);
            foreach (var taskId in taskIds)
            {
                await _activityLog.AddAsync(new ActivityLogEntry
                {
                    TaskId = taskId,
                    EventType = "Restored",
                    Description = L.T("Restaurada junto com a coluna {0}", column.Name)
                });
                if (_webhooks is not null)
                    await _webhooks.PublishAsync(taskId, WebhookEvent.TaskRestored);
            }
            await _changeFeed.BoardChangedAsync(column.BoardId);
            return taskIds.Count;
        });

    /// <summary>Colunas arquivadas de um quadro (<paramref name="boardId"/> nulo = o pessoal).</summary>
    public Task<List<ArchivedColumn>> GetArchivedColumnsAsync(Guid? boardId) =>
        _columns.GetArchivedAsync(boardId);

    /// <summary>Os quadros do usuário na lixeira, mais recente primeiro.</summary>
    public async Task<List<Board>> GetArchivedBoardsAsync() =>
        (await _boards.GetAllAsync(true))
            .Where(b => b.DeletedAt is not null && b.OwnerUserId == _currentUser.UserId)
            .OrderByDescending(b => b.DeletedAt)
            .ToList();

    /// <summary>Restaura o quadro da lixeira (cabe na cota).</summary>
    public Task RestoreBoardAsync(Guid boardId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // The plan check runs before the restore, so a rejected restore leaves the board in
            // the trash.
            await _plans.RequireNewBoardAsync();
            await _boards.RestoreAsync(boardId);
            await _changeFeed.BoardChangedAsync(boardId);
        });

    /// <summary>Arquiva o quadro; os convidados o perdem na próxima sincronia.</summary>
    public Task ArchiveBoardAsync(Guid boardId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            await _boards.SoftDeleteAsync(boardId);
            await _changeFeed.BoardChangedAsync(boardId);
        });

    /// <summary>Exclui o quadro para sempre.</summary>
    public Task DeleteBoardAsync(Guid boardId) =>
        _unitOfWork.ExecuteAsync(async () =>
        {
            // DeleteAsync returns the affected members; each one gets an access-change notice, and
            // no board-change notice is sent.
            foreach (var member in await _boards.DeleteAsync(boardId))
                await _changeFeed.AccessChangedAsync(member);
        });

    /// <summary>
    /// Publica o que a estrutura tem de novo: coluna criada, etiqueta criada, e os
    /// campos criados (card_field_added) ou alterados (card_field_changed).
    /// </summary>
    private async Task PublishStructureAsync(
        Guid boardId, List<BoardColumn> oldColumns, List<Label> oldLabels,
        List<BoardField> oldFields, BoardSettings settings)
    {
        // Columns and labels are matched by Id, so only new ones are published; removed or renamed
        // columns and labels raise no event.
        var columnIds = oldColumns.Select(c => c.Id).ToHashSet();
        foreach (var column in settings.Columns.Where(c => !columnIds.Contains(c.Id)))
            await _webhooks!.PublishBoardAsync(boardId, WebhookEvent.ColumnAdded, column.Name);

        var labelIds = oldLabels.Select(l => l.Id).ToHashSet();
        foreach (var label in settings.Labels.Where(l => !labelIds.Contains(l.Id)))
            await _webhooks!.PublishBoardAsync(boardId, WebhookEvent.LabelAdded, label.Name);

        // A null Fields means fields were not part of this save, so there is nothing to compare.
        if (settings.Fields is null) return;
        var oldById = oldFields.ToDictionary(f => f.Id);
        foreach (var field in settings.Fields)
        {
            // Example: old fields {A}, new fields {A with a new name, B}: A raises FieldChanged
            // and B raises FieldAdded.
            if (!oldById.TryGetValue(field.Id, out var before))
                await _webhooks!.PublishBoardAsync(boardId, WebhookEvent.FieldAdded, field.Name);
            else if (FieldChanged(before, field))
                await _webhooks!.PublishBoardAsync(boardId, WebhookEvent.FieldChanged, field.Name);
        }
    }

    /// <summary>
    /// Incoming names and option names are trimmed before comparing, while stored values are
    /// compared as they are. Currency counts only when both versions are Money. Options are
    /// compared in order, so [(Low, red), (High, blue)] becoming [(High, blue), (Low, red)] counts
    /// as a change.
    /// </summary>
    private static bool FieldChanged(BoardField old, BoardField now) =>
        old.Name != now.Name.Trim() || old.Type != now.Type || old.ShowOnCard != now.ShowOnCard
        || (old.Type == FieldType.Money && now.Type == FieldType.Money && old.Currency != now.Currency)
        || !old.Options.Select(o => (o.Name, o.Color))
            .SequenceEqual(now.Options.Select(o => (o.Name.Trim(), o.Color)));

    private static string RequireBoardName(string name)
    {
        // Returns the trimmed name, so "  Sprint " is stored as "Sprint".
        if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
        throw new DomainException(L.T("O quadro precisa de nome."));
    }
}
