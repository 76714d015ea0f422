/*
 * Checks BoardImport on CSV, Trello JSON and Monday .xlsx input, and checks the welcome board
 * template. Each file goes through DetectSource, which picks the source from the file name. The
 * tests then assert on the ImportedBoard: a name taken from the file name, plus its columns,
 * labels, tasks, custom fields and warnings. Files that cannot be read or hold no task are
 * expected to throw DomainException with a Portuguese message.
 */
using System.IO.Compression;
using System.Text;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Import;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Tests.Core;

public class ImportTests
{
    private static ImportedBoard Read(string fileName, string content) => Read(fileName, new MemoryStream(Encoding.UTF8.GetBytes(content)));

    /// <summary>
    /// DetectSource returns a nullable value, and every file name used here has a known extension.
    /// </summary>
    private static ImportedBoard Read(string fileName, Stream stream) =>
        BoardImport.Read(stream, fileName, BoardImport.DetectSource(fileName)!.Value);

    [Fact]
    public void Csv_MapsKnownHeadersAndTypesTheRest()
    {
        // The CSV is semicolon-separated, with day-first dates and decimal commas. Horas and
        // Solicitante are not known headers: Horas becomes a number field, and Solicitante is
        // folded into the description. The date "ontem" is unreadable and is dropped with one
        // warning. "Contas" is expected to merge into the existing "contas" label.
        var board = Read("tarefas.csv", """"
            Título;Prazo;Prioridade;Status;Etiquetas;Horas;Solicitante
            Pagar luz;05/03/2026;Alta;A fazer;casa, contas;1,5;Ana
            Revisar contrato;ontem;;Feito;Contas;2;
            "Linha; com ""aspas""";2026-03-10;baixa;;;3;
            """");

        Assert.Equal("tarefas", board.Name);
        Assert.Equal(["A fazer", "Feito"], board.Columns.Select(c => c.Name));
        Assert.True(board.Columns[1].IsDone);
        Assert.Equal(["casa", "contas"], board.Labels.Select(l => l.Name));
        var (luz, contrato, linha) = (board.Tasks[0], board.Tasks[1], board.Tasks[2]);
        // "1,5" is stored as "1.5", so the decimal comma is normalised.
        Assert.Equal((new DateOnly(2026, 3, 5), TaskPriority.High, "Solicitante: Ana", "1.5"), (luz.DueDate, luz.Priority, luz.Description, luz.Fields["Horas"]));
        // An empty priority falls back to Medium, and "ontem" leaves no due date.
        Assert.Equal(((DateOnly?)null, TaskPriority.Medium, "Feito"), (contrato.DueDate, contrato.Priority, contrato.Column));
        Assert.Equal(["contas"], contrato.Labels);
        // An empty status puts the task in the first column. The quoted title keeps its semicolon
        // and has its doubled quotes undoubled.
        Assert.Equal(("Linha; com \"aspas\"", "A fazer", TaskPriority.Low), (linha.Title, linha.Column, linha.Priority));
        Assert.Equal(FieldType.Number, Assert.Single(board.Fields).Type);
        Assert.Contains("1 datas", Assert.Single(board.Warnings));
    }

    [Fact]
    public void Csv_WithoutTitleColumn_WarnsAndUsesTheFirstColumn()
    {
        // This file is comma-separated and no header is a title, so the first column is used and
        // the warning names it in quotes.
        var board = Read("x.csv", "Coisa,Status\nComprar pão,Feito\n");

        Assert.Equal("Comprar pão", Assert.Single(board.Tasks).Title);
        Assert.Contains("\"Coisa\"", Assert.Single(board.Warnings));
    }

    /// <summary>
    /// Messages are matched by prefix. A JSON object whose lists is not an array is refused like
    /// non-JSON. A file starting with "PK" that is not a valid zip is refused as a spreadsheet.
    /// </summary>
    [Theory]
    [InlineData("vazio.csv", "", "A planilha está vazia.")]
    [InlineData("so-cabecalho.csv", "Título;Prazo\n", "Nenhuma tarefa")]
    [InlineData("quadro.json", "não é json", "O arquivo não é um quadro exportado do Trello")]
    [InlineData("quadro.json", "{\"name\":\"x\",\"lists\":{}}", "O arquivo não é um quadro exportado do Trello")]
    [InlineData("quadro.json", "{\"lists\":[],\"cards\":[]}", "Nenhuma tarefa")]
    [InlineData("board.xlsx", "PK? não é zip", "O arquivo não é uma planilha")]
    public void Read_RefusesFilesWithoutTasks(string fileName, string content, string message) =>
        Assert.StartsWith(message, Assert.Throws<DomainException>(() => Read(fileName, content)).Message);

    [Fact]
    public void Trello_ReadsOpenListsCardsLabelsChecklistsAndComments()
    {
        // The closed list is dropped along with its card, which is counted in the warning. The
        // closed card in an open list is kept but archived.
        var board = Read("trello.json", """
            {"name":"Casa",
             "lists":[{"id":"l2","name":"Feito","pos":2},{"id":"l1","name":"A fazer","pos":1},{"id":"l3","name":"Velha","closed":true}],
             "labels":[{"id":"g","name":"","color":"green"},{"id":"u","name":"Urgente","color":"red_dark"}],
             "cards":[{"id":"c2","name":"Pintar","idList":"l2","closed":true},
                      {"id":"c1","name":"Luz","idList":"l1","due":"2026-03-05T12:00:00.000Z","idLabels":["g","u"]},
                      {"id":"c3","name":"Perdido","idList":"l3"}],
             "checklists":[{"idCard":"c1","checkItems":[{"name":"b","state":"incomplete","pos":2},{"name":"a","state":"complete","pos":1}]}],
             "actions":[{"type":"commentCard","date":"2026-03-01T10:00:00Z","data":{"card":{"id":"c1"},"text":"Oi"},"memberCreator":{"fullName":"Ana"}}]}
            """);

        Assert.Equal("Casa", board.Name);
        // Lists come back ordered by pos, not by their order in the file.
        Assert.Equal(["A fazer", "Feito"], board.Columns.Select(c => c.Name));
        Assert.Equal(["Luz", "Pintar"], board.Tasks.Select(t => t.Title));
        var luz = board.Tasks[0];
        Assert.Equal(new DateOnly(2026, 3, 5), luz.DueDate);
        // The unnamed green label takes a name from its color.
        Assert.Equal(["Verde", "Urgente"], luz.Labels);
        // Checklist items are ordered by pos, with complete mapped to true.
        Assert.Equal([new("a", true), new ImportedChecklistItem("b", false)], luz.Checklist);
        Assert.Equal(("Ana", "Oi"), (luz.Comments[0].AuthorName, luz.Comments[0].Text));
        Assert.True(board.Tasks[1].Archived);
        Assert.Contains("1 cartões", Assert.Single(board.Warnings));
    }

    [Fact]
    public void Monday_SkipsBoardAndGroupTitlesAndReadsSerialDates()
    {
        // The sheet has a board title row, then, for each group, a title row, a header row and its
        // tasks. 45292 is an Excel serial date: counting days from 1899-12-30 gives 2024-01-01.
        using var xlsx = Xlsx(
            ["Quadro X"], ["Grupo 1"], ["Name", "Status", "Date"], ["Tarefa A", "Done", 45292],
            ["Grupo 2"], ["Name", "Status", "Date"], ["Tarefa B", "Working on it", ""]);

        var board = Read("Obra.xlsx", xlsx);

        // The board name comes from the file name without its extension, and the layout is
        // recognised as Monday.
        Assert.Equal(("Obra", ImportSource.Monday), (board.Name, board.Source));
        Assert.Equal(["Tarefa A", "Tarefa B"], board.Tasks.Select(t => t.Title));
        Assert.Equal(new DateOnly(2024, 1, 1), board.Tasks[0].DueDate);
        Assert.True(board.Columns.Single(c => c.Name == "Done").IsDone);
    }

    // The smallest .xlsx ExcelDataReader reads: one sheet, strings inline, numbers as values.
    private static MemoryStream Xlsx(params object[][] rows)
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the stream usable after the archive is disposed. That disposal also
        // writes the zip directory before the stream is rewound.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            // Disposing each writer flushes its entry before the next one is created.
            void Add(string path, string xml) { using var w = new StreamWriter(zip.CreateEntry(path).Open()); w.Write(xml); }
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            // These entries form a chain: the root relationships point to the workbook, whose
            // relationships point to the one sheet.
            Add("_rels/.rels", $"""<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="r1" Type="{rel}/officeDocument" Target="xl/workbook.xml"/></Relationships>""");
            Add("xl/workbook.xml", $"""<workbook xmlns="http://schemas.openxmlformats.org/spreadsheetml/2006/main" xmlns:r="{rel}"><sheets><sheet name="S" sheetId="1" r:id="s1"/></sheets></workbook>""");
            Add("xl/_rels/workbook.xml.rels", $"""<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="s1" Type="{rel}/worksheet" Target="worksheets/sheet1.xml"/></Relationships>""");
            // Strings become inline-string cells, so no shared-string table is needed; anything
            // else is written as a plain value.
            var data = string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(c =>
                c is string s ? $"<c t=\"inlineStr\"><is><t>{s}</t></is></c>" : $"<c><v>{c}</v></c>")) + "</row>"));
            Add("xl/worksheets/sheet1.xml", $"""<worksheet xmlns="http://schemas.openxmlformats.org/spreadsheetml/2006/main"><sheetData>{data}</sheetData></worksheet>""");
        }
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void WelcomeBoard_TasksPointAtColumnsLabelsAndOptionsTheBoardHas()
    {
        var today = new DateOnly(2026, 3, 4);
        // Built with "pt", a download link and a fixed today, so due dates can be bounded.
        var board = WelcomeBoard.Build("pt", "https://raltalix.example/baixar", today);

        var effort = Assert.Single(board.Fields);
        Assert.All(board.Tasks, t =>
        {
            Assert.Contains(t.Column, board.Columns.Select(c => c.Name));
            Assert.All(t.Labels, l => Assert.Contains(l, board.Labels.Select(x => x.Name)));
            // Every field value on a task must be one of the options of the board's single field.
            Assert.All(t.Fields, f => Assert.Contains((f.Key, f.Value), effort.Options.Select(o => (effort.Name, o.Name))));
            // Due dates, when set, must fall within ten days from today.
            Assert.True(t.DueDate is null || (t.DueDate >= today && t.DueDate <= today.AddDays(10)));
        });
        var done = board.Columns.Single(c => c.IsDone).Name;
        // Exactly one task sits in the done column.
        Assert.Equal("Criar sua conta no Raltalix", Assert.Single(board.Tasks, t => t.Column == done).Title);
        Assert.Contains(board.Tasks, t => t.Description!.EndsWith("https://raltalix.example/baixar"));
    }
}
