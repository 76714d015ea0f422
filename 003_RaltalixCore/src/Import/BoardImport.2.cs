using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Import;

/// <summary>Porta única de entrada: o dono do arquivo escolhe a origem, a gente só confere a extensão.</summary>
public static class BoardImport
{
    public const long MaxFileBytes = 50L * 1024 * 1024;

    /// <summary>Origem pela extensão — o Trello exporta JSON; os outros dois, planilha. Null se a
    /// extensão não é de nenhum dos três formatos suportados.</summary>
    public static ImportSource? DetectSource(string fileName) =>
        Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".json" => ImportSource.Trello,
            ".csv" or ".txt" or ".tsv" => ImportSource.Csv,
            ".xlsx" => ImportSource.Monday,
            _ => null,
        };

    /// <summary>Lê o arquivo na origem escolhida; o nome do arquivo vira o nome do quadro nas origens
    /// CSV e Monday. Falha se o arquivo não tiver nenhuma tarefa.</summary>
    public static ImportedBoard Read(Stream stream, string fileName, ImportSource source)
    {
        var name = Path.GetFileNameWithoutExtension(fileName);
        var board = source switch
        {
            ImportSource.Trello => TrelloImport.Read(stream),
            ImportSource.Csv => CsvImport.Read(stream, name),
            _ => MondayImport.Read(stream, name),   // Monday
        };
        if (board.Tasks.Count == 0)
            throw new DomainException(L.T("Nenhuma tarefa encontrada no arquivo."));
        return board;
    }
}
