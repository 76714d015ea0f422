/*
 * Drives board and task operations through the client against an in-process server and reads the
 * state back after each step. It covers column and task ordering, completion and reopening,
 * archiving, deletion, version checks, moving columns between boards, templates and the free
 * plan's board limit.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Import;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;
using Raltalix.Core.Templates;

namespace Raltalix.Tests.Server;

public class BoardTests
{
    /// <summary>
    /// Lists one column's titles in Position order. Tasks are fetched for the whole scope with the
    /// given filter as of the fixed test day and then narrowed to the column.
    /// </summary>
    private static async Task<string[]> TitlesAsync(StandInConnection c, TaskScope scope, Guid columnId, TaskListFilter filter = TaskListFilter.Active) =>
        (await c.TaskQueries.GetTasksAsync(scope, filter, StandInConnection.Today))
            .Where(t => t.ColumnId == columnId).OrderBy(t => t.Position).Select(t => t.Title).ToArray();

    [Fact]
    public async Task BoardWithColumnsAndTasksReadsBackAfterEachChange()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        // The padded name is saved first. SaveAsync then replaces the settings with three columns,
        // the third marked done, one label and no fields.
        var board = await c.Boards.CreateBoardAsync(" Mudança ");
        var scope = TaskScope.Board(board.Id);
        await c.Boards.SaveAsync(board.Id, new BoardSettings("Mudança",
            [new BoardColumn { Name = "Caixas" }, new BoardColumn { Name = "Transporte" }, new BoardColumn { Name = "Pronto", IsDone = true }],
            [new Label { Name = "Frágil", Color = "#D96C6C" }], []));
        var columns = await c.BoardQueries.GetColumnsAsync(scope);
        Assert.Equal(["Caixas", "Transporte", "Pronto"], columns.Select(col => col.Name));
        var (todo, doing, done) = (columns[0].Id, columns[1].Id, columns[2].Id);
        var label = Assert.Single(await c.BoardQueries.GetLabelsAsync(scope));

        var dishes = await c.Tasks.CreateAsync(new NewTask("Louça", board.Id, todo, LabelIds: [label.Id]));
        var books = await c.Tasks.CreateAsync(new NewTask("Livros", board.Id, todo));
        var plants = await c.Tasks.CreateAsync(new NewTask("Plantas", board.Id, todo));

        await c.Tasks.MoveToColumnAsync(dishes.Id, doing);
        // PlaceAsync puts the task just before the given one, so Plantas now comes ahead of
        // Livros.
        await c.Tasks.PlaceAsync(plants.Id, todo, books.Id);
        Assert.Equal(["Plantas", "Livros"], await TitlesAsync(c, scope, todo));

        // Completing moves the task into the done column and stamps CompletedAt.
        await c.Tasks.CompleteAsync(books.Id);
        Assert.Equal(done, (await c.TaskQueries.GetTaskAsync(books.Id))!.ColumnId);
        Assert.NotNull((await c.TaskQueries.GetTaskAsync(books.Id))!.CompletedAt);

        // Reopening clears CompletedAt and puts the task at the top of the second column, ahead of
        // Louça. Its history still holds the Completed event.
        await c.Tasks.ReopenAsync(books.Id);
        Assert.Equal(["Livros", "Louça"], await TitlesAsync(c, scope, doing));
        Assert.Null((await c.TaskQueries.GetTaskAsync(books.Id))!.CompletedAt);
        Assert.Contains(await c.TaskQueries.GetHistoryAsync(books.Id), e => e.EventType == "Completed");

        // Archived tasks leave the Active list and show only under the Archived filter until
        // restored.
        await c.Tasks.ArchiveAsync(dishes.Id);
        Assert.Equal(["Livros"], await TitlesAsync(c, scope, doing));
        Assert.Equal(["Louça"], await TitlesAsync(c, scope, doing, TaskListFilter.Archived));
        await c.Tasks.RestoreAsync(dishes.Id);

        // After deletion the task can no longer be fetched at all.
        await c.Tasks.DeleteAsync(plants.Id);
        Assert.Null(await c.TaskQueries.GetTaskAsync(plants.Id));

        // In the final layout the first column is empty after the move and the deletion, both
        // remaining tasks sit in the second column, and the done column is empty after the reopen.
        // The label set at creation survived the moves, the archive and the restore.
        Assert.Empty(await TitlesAsync(c, scope, todo));
        Assert.Equal(["Livros", "Louça"], await TitlesAsync(c, scope, doing));
        Assert.Empty(await TitlesAsync(c, scope, done));
        Assert.Equal([label.Id], (await c.TaskQueries.GetTaskAsync(dishes.Id))!.LabelIds);
    }

    [Fact]
    public async Task TaskEditsRefuseAStaleVersionAndABlankTitle()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var column = (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null)))[0];
        var task = await c.Tasks.CreateAsync(new NewTask("Louça", null, column.Id));

        // Passing the current Version succeeds, and the same number sent again is then stale and
        // refused with ConflictException.
        await c.Tasks.UpdateAsync(task.Id, new TaskChanges("Louça e copos", null, TaskPriority.High, null, [], ExpectedVersion: task.Version));
        await Assert.ThrowsAsync<ConflictException>(() =>
            c.Tasks.UpdateAsync(task.Id, new TaskChanges("Outra", null, null, null, [], ExpectedVersion: task.Version)));
        // A blank title is refused even with no version given.
        await Assert.ThrowsAsync<DomainException>(() => c.Tasks.UpdateAsync(task.Id, new TaskChanges(" ", null, null, null, [])));

        // Only the first update took effect.
        var saved = (await c.TaskQueries.GetTaskAsync(task.Id))!;
        Assert.Equal(("Louça e copos", TaskPriority.High), (saved.Title, saved.Priority));
    }

    [Fact]
    public async Task ColumnsArchiveRestoreAndMoveWithTheirTasks()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var board = (await c.BoardQueries.GetBoardsAsync())[0];
        var scope = TaskScope.Board(board.Id);
        var columns = await c.BoardQueries.GetColumnsAsync(scope);
        var todo = await TitlesAsync(c, scope, columns[0].Id);

        // Archiving a column returns how many tasks went with it, and the archived list reports
        // the same count.
        Assert.Equal(todo.Length, await c.Boards.ArchiveColumnAsync(columns[0].Id));
        // Two columns remain, so the sign-up board starts with three.
        Assert.Equal(2, (await c.BoardQueries.GetColumnsAsync(scope)).Count);
        Assert.Equal(todo.Length, Assert.Single(await c.Boards.GetArchivedColumnsAsync(board.Id)).TaskCount);

        // Restoring brings the column back with its tasks in their earlier order.
        Assert.Equal(todo.Length, await c.Boards.RestoreColumnAsync(columns[0].Id));
        Assert.Equal(todo, await TitlesAsync(c, scope, columns[0].Id));

        // A null target moves the column to the personal board, Board(null), which then has five
        // columns. The column's one task travels with it.
        await c.Boards.MoveColumnAsync(columns[1].Id, null);
        Assert.Equal(5, (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(null))).Count);
        Assert.Single(await TitlesAsync(c, TaskScope.Board(null), columns[1].Id));
    }

    [Fact]
    public async Task TemplateRoundTrip()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var welcome = (await c.BoardQueries.GetBoardsAsync())[0];

        // Saving the sign-up board with its tasks gives a template of 12 tasks. A template built
        // from columns alone has 0, and the user may delete both.
        var saved = await c.Templates.SaveFromBoardAsync(welcome.Id, new SaveTemplateRequest("Meu modelo", "", IncludeTasks: true, Share: false));
        var columnsOnly = await c.Templates.CreateAsync(new NewTemplateRequest("Só colunas", "", false,
            new ImportedBoard { Columns = [new() { Name = "Ideias" }, new() { Name = "Feito", IsDone = true }] }));
        var listed = await c.Templates.GetAllAsync();
        Assert.Equal([(12, true), (0, true)], listed.Select(t => (t.TaskCount, t.CanDelete)));

        var copy = await c.Templates.CreateBoardAsync(saved.Id, "Cópia");
        Assert.Equal("Cópia", copy.Name);
        // Reads column names followed by sorted task titles, so a board and its copy compare equal
        // only if both match.
        async Task<string[]> Read(Guid boardId) =>
            [.. (await c.BoardQueries.GetColumnsAsync(TaskScope.Board(boardId))).Select(col => col.Name),
             .. (await c.TaskQueries.GetTasksAsync(TaskScope.Board(boardId), TaskListFilter.Active, StandInConnection.Today)).Select(t => t.Title).Order()];
        Assert.Equal(await Read(welcome.Id), await Read(copy.Id));

        await c.Templates.DeleteAsync(saved.Id);
        await c.Templates.DeleteAsync(columnsOnly.Id);
        // Once both templates are deleted nothing is listed, so this user sees no other templates.
        Assert.Empty(await c.Templates.GetAllAsync());
    }

    [Fact]
    public async Task FreePlanAllowsThreeBoardsAndSellsNothing()
    {
        // The sign-up board plus these two reaches the free limit of three.
        await using var c = await StandInConnection.SignedUpAsync();
        var second = await c.Boards.CreateBoardAsync("Dois");
        await c.Boards.CreateBoardAsync("Três");

        var refused = await Assert.ThrowsAsync<PlanLimitException>(() => c.Boards.CreateBoardAsync("Quatro"));
        Assert.Equal(PlanService.BoardLimitMessage(3), refused.Message);
        Assert.False((await c.Account.GetPlanAsync()).CanCreateBoard);
        var template = await c.Templates.CreateAsync(new NewTemplateRequest("Modelo", "", false, new ImportedBoard()));
        // Creating a board from a template counts against the same limit.
        await Assert.ThrowsAsync<PlanLimitException>(() => c.Templates.CreateBoardAsync(template.Id, "Quatro"));

        // Archiving a board frees its slot. The archived board then cannot be restored while the
        // limit is full again.
        await c.Boards.ArchiveBoardAsync(second.Id);
        await c.Boards.CreateBoardAsync("Quatro");
        await Assert.ThrowsAsync<PlanLimitException>(() => c.Boards.RestoreBoardAsync(second.Id));

        // The free account here offers no subscription and refuses checkout.
        Assert.False((await c.Account.GetBillingAsync()).CanSubscribe);
        await Assert.ThrowsAsync<DomainException>(() => c.Account.CheckoutAsync(new CheckoutRequest(PaidPlan.Pessoal, BillingInterval.Monthly)));
    }
}
