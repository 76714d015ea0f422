/*
 * Imports a board from a file another tool exported. The person picks the source (Trello, a CSV
 * sheet or monday.com), then a file; Read checks its extension against the source and parses it
 * with Core's BoardImport.Read, and the sheet shows what came out: the board's name, its columns
 * with their task counts (each may be marked done before importing), a summary and the warnings.
 * Import copies those marks into the parsed board, sends it to IImportService, keeps the new
 * board's id in CreatedBoardId and closes; the host then opens that board.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>Importar um quadro de um arquivo exportado do Trello, de uma planilha CSV ou do monday.com.</summary>
public partial class ImportBoardViewModel : SheetViewModel
{
    private readonly IImportService _imports;
    /// <summary>The board read from the chosen file; null until a file was read.</summary>
    private ImportedBoard? _board;

    public ImportBoardViewModel(IImportService imports)
    {
        _imports = imports;
        _selectedSource = Sources[0];
    }

    public override string Title => L.T("Importar quadro");

    /// <summary>As origens possíveis, com as instruções de exportação de cada uma.</summary>
    public static IReadOnlyList<ImportSourceOption> Sources =>
    [
        new(ImportSource.Csv, L.T("Planilha (CSV)"),
            L.T("Uma linha por tarefa, com o cabeçalho na primeira linha: título, descrição, coluna ou status, prazo, prioridade e etiquetas. As outras colunas viram campos."),
            ".csv, .tsv, .txt"),
        new(ImportSource.Trello, "Trello",
            L.T("No Trello: menu do quadro → Imprimir, exportar e compartilhar → Exportar como JSON."),
            ".json"),
        new(ImportSource.Monday, "monday.com",
            L.T("No monday.com: ⋯ do quadro → Exportar → Exportar para o Excel."),
            ".xlsx"),
    ];

    /// <summary>Changing the source forgets the file read for the previous one.</summary>
    [ObservableProperty] private ImportSourceOption _selectedSource;

    [ObservableProperty] private string? _fileName;
    [ObservableProperty] private string _boardName = string.Empty;
    [ObservableProperty] private string? _summary;
    [ObservableProperty] private bool _hasFile;
    [ObservableProperty] private string? _errorMessage;

    /// <summary>The columns of the file, with how many tasks go into each.</summary>
    public ObservableCollection<ImportColumnRow> Columns { get; } = [];

    /// <summary>What the file had that the board will not: shown before importing.</summary>
    public ObservableCollection<string> Warnings { get; } = [];

    /// <summary>The board created; null until the import succeeded.</summary>
    public Guid? CreatedBoardId { get; private set; }

    partial void OnSelectedSourceChanged(ImportSourceOption value) => Show(null, null);

    /// <summary>Reads the file the person picked, as the chosen source.</summary>
    public void Read(Stream stream, string fileName, long size)
    {
        ErrorMessage = null;
        if (BoardImport.DetectSource(fileName) != SelectedSource.Source)
        {
            Show(null, null);
            ErrorMessage = L.T("Escolha um arquivo {0}.", SelectedSource.Extensions);
            return;
        }
        if (size > BoardImport.MaxFileBytes)
        {
            Show(null, null);
            ErrorMessage = L.T("O arquivo passa de {0} MB.", BoardImport.MaxFileBytes / (1024 * 1024));
            return;
        }
        try
        {
            Show(BoardImport.Read(stream, fileName, SelectedSource.Source), fileName);
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            Show(null, null);
            ErrorMessage = ex.Message;
        }
    }

    private void Show(ImportedBoard? board, string? fileName)
    {
        _board = board;
        FileName = fileName;
        HasFile = board is not null;
        Columns.Clear();
        Warnings.Clear();
        Summary = null;
        if (board is null) return;

        BoardName = board.Name;
        foreach (var column in board.Columns)
            Columns.Add(new ImportColumnRow(column, board.Tasks.Count(t => t.Column == column.Name)));
        foreach (var warning in board.Warnings)
            Warnings.Add(warning);
        Summary = L.T("{0} tarefas, {1} etiquetas e {2} campos", board.Tasks.Count, board.Labels.Count, board.Fields.Count);
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        if (_board is null) return;
        ErrorMessage = null;
        _board.Name = BoardName.Trim();
        // The rows' done marks are the person's; the parsed columns take them only now.
        foreach (var row in Columns)
            row.Column.IsDone = row.IsDone;
        try
        {
            var created = await _imports.ImportAsync(_board);
            CreatedBoardId = created.Id;
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex))
        {
            ErrorMessage = ex.Message;
        }
    }
}
