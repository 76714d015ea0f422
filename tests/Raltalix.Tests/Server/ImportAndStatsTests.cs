/*
 * Checks importing a CSV file into a new board, and the board statistics the server reports, both
 * through the client against an in-process server.
 */
using System.Text;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Import;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;
using Raltalix.Core.Services;

namespace Raltalix.Tests.Server;

public class ImportAndStatsTests
{
    [Fact]
    public async Task CsvImportBuildsABoardWithItsColumnsLabelsFieldsAndTasks()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        // The file is semicolon-separated and uses a decimal comma. The header has title, status
        // and label columns plus one extra column for hours.
        var csv = "Título;Status;Etiquetas;Horas\nPagar luz;A fazer;casa;1,5\nRevisar contrato;Feito;contas;2\n";
        // The file name is passed in as well, and the board is named after it without its
        // extension.
        var imported = BoardImport.Read(new MemoryStream(Encoding.UTF8.GetBytes(csv)), "contas.csv", ImportSource.Csv);

        var board = (await new HttpImportService(c.Api).ImportAsync(imported))!;
        var scope = TaskScope.Board(board.Id);
        Assert.Equal("contas", board.Name);
        // Status values become the columns in the order they first appear. The extra column
        // becomes a single field, and its "1,5" is stored as "1.5".
        Assert.Equal(["A fazer", "Feito"], (await c.BoardQueries.GetColumnsAsync(scope)).Select(col => col.Name));
        var hours = Assert.Single(await c.BoardQueries.GetFieldsAsync(scope));
        var labels = (await c.BoardQueries.GetLabelsAsync(scope)).ToDictionary(l => l.Id, l => l.Name);
        var tasks = (await c.TaskQueries.GetTasksAsync(scope, TaskListFilter.Active, StandInConnection.Today)).OrderBy(t => t.Title).ToList();
        Assert.Equal(["Pagar luz", "Revisar contrato"], tasks.Select(t => t.Title));
        Assert.Equal(("casa", "1.5", false), (labels[tasks[0].LabelIds.Single()], tasks[0].FieldValues[hours.Id], tasks[0].CompletedAt is not null));
        // The task in the second status column arrives completed.
        Assert.Equal(("contas", true), (labels[tasks[1].LabelIds.Single()], tasks[1].CompletedAt is not null));

        // O limite de quadros do plano grátis vale para o que se importa.
        await c.Boards.CreateBoardAsync("Terceiro");
        await Assert.ThrowsAsync<PlanLimitException>(() => new HttpImportService(c.Api).ImportAsync(imported));
    }

    [Fact]
    public async Task BoardStatsCountOpenOverdueDueSoonAndCompletedByColumnAndByBoard()
    {
        await using var c = await StandInConnection.SignedUpAsync();
        var stats = new HttpStatsService(c.Api);
        var board = await c.Boards.CreateBoardAsync("Obra");
        var columns = await c.BoardQueries.GetColumnsAsync(TaskScope.Board(board.Id));
        var today = StandInConnection.Today;
        // Three tasks go into the first column: one due yesterday, one due in three days, and one
        // completed right away.
        await c.Tasks.CreateAsync(new NewTask("Atrasada", board.Id, columns[0].Id, today.AddDays(-1)));
        await c.Tasks.CreateAsync(new NewTask("Logo", board.Id, columns[0].Id, today.AddDays(3)));
        var done = await c.Tasks.CreateAsync(new NewTask("Feita", board.Id, columns[0].Id));
        await c.Tasks.CompleteAsync(done.Id);

        var s = await stats.GetAsync(TaskScope.Board(board.Id), today);
        // The completed task leaves the first column, which keeps the two open tasks and the one
        // overdue. The last column holds the completed task.
        Assert.Equal((2, 1, 1, 1, 3), (s.Open, s.Overdue, s.DueSoon, s.CompletedLast30, s.CreatedLast30));
        Assert.Equal(columns.Select(col => col.Name), s.ByGroup.Select(g => g.Name));
        Assert.Equal((2, 1), (s.ByGroup[0].Value, s.ByGroup[0].Overdue));
        Assert.Equal(1, s.ByGroup[^1].Value);

        // Across all scopes the bars group by board, and this board's bar carries its two open
        // tasks and one overdue.
        var all = await stats.GetAsync(TaskScope.All, today);
        Assert.Contains(all.ByGroup, g => g.Name == "Obra" && g.Value == 2 && g.Overdue == 1);
    }
}
