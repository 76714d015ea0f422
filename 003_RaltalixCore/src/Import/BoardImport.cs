namespace Raltalix.Core.Import;

using System.Text;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

// Importação para o Raltalix (importação.md): lê o exportar do Trello (JSON),
// do monday.com (Excel) e de planilhas em CSV e devolve o quadro em memória,
// pronto para IBoardRepository.CreateImportedAsync. Não conhece nada de banco
// nem de API.
public static class BoardImport
{
    public const long MaxFileBytes = 50L * 1024 * 1024;

    // A extensão diz de qual ferramenta o arquivo veio (importação.md § 2.1).
    public static ImportSource? DetectSource(string fileName) => Path
        .GetExtension(fileName).ToLowerInvariant() switch
    {
        ".json" => ImportSource.Trello,
        ".csv" or ".txt" or ".tsv" => ImportSource.Csv,
        ".xlsx" => ImportSource.Monday,
        _ => null,
    };

    public static ImportedBoard Read(Stream stream, string fileName, ImportSource source)
    {
        var name = Path.GetFileNameWithoutExtension(fileName);
        var board = source switch
        {
            ImportSource.Trello => TrelloImport.Read(stream),
            ImportSource.Csv => CsvImport.Read(stream, name),
            _ => MondayImport.Read(stream, name),
        };
        if (board.Tasks.Count == 0)
            throw new DomainException(L.T("Nenhuma tarefa encontrada no arquivo."));
        return board;
    }
}

// CSV tal como o Jira, o Redmine e as planilhas o exportam (importação.md): os
// campos extras são todas as colunas que não forem do Raltalix. A montagem
// a partir das linhas é compartilhada com o monday (MondayImport).
internal static class CsvImport
{
    public static ImportedBoard Read(Stream stream, string boardName) =>
        FromRows(Rows(ReadText(stream)), boardName, ImportSource.Csv, allowSerialDates: false);

    public static ImportedBoard FromRows(
        List<List<string>> rows, string boardName, ImportSource source, bool allowSerialDates)
    {
        // A primeira linha com algum texto é o cabeçalho.
        var headerAt = rows.FindIndex(r => r.Any(c => !string.IsNullOrWhiteSpace(c)));
        if (headerAt < 0)
            throw new DomainException(L.T("A planilha está vazia."));

        var header = rows[headerAt];
        var map = ImportText.MapHeaders(header);
        var board = new ImportedBoard
        {
            Name = boardName,
            Source = source,
        };

        if (!map.ContainsKey(ImportText.Field.Title))
        {
            // Sem coluna de título reconhecida: a primeira coluna é o título.
            map[ImportText.Field.Title] = 0;
            board.Warnings.Add(L.T("Nenhuma coluna de título reconhecida (como \"Título\" ou \"Nome\"): usando \"{0}\".", header[0]));
        }

        var named = header
            .Select((h, i) => (h, i))
            .Where(h => !string.IsNullOrWhiteSpace(h.Item1) && !map.ContainsValue(h.Item2))
            .ToList();

        int badDates = 0;
        foreach (var row in rows.Skip(headerAt + 1))
        {
            string? cell(ImportText.Field field) =>
                map.TryGetValue(field, out var i) && i < row.Count ? ImportText.Clean(row[i]) : null;

            var title = cell(ImportText.Field.Title);
            if (title is null)
                continue;

            var dueText = cell(ImportText.Field.DueDate);
            var due = ImportText.ParseDate(dueText, allowSerialDates);
            if (dueText is not null && due is null)
                badDates++;

            board.Tasks.Add(new ImportedTask
            {
                Title = title,
                Description = ImportText.WithRequester(cell(ImportText.Field.Description), cell(ImportText.Field.Requester)),
                Column = cell(ImportText.Field.Column),
                DueDate = due,
                Priority = ImportText.ParsePriority(cell(ImportText.Field.Priority)),
                Labels = ImportText.SplitLabels(cell(ImportText.Field.Labels)),
                Fields = named
                    .Where(h => h.Item2 < row.Count && !string.IsNullOrWhiteSpace(row[h.Item2]))
                    .DistinctBy(h => h.Item1.Trim())
                    .ToDictionary(h => h.Item1.Trim(), h => row[h.Item2].Trim()),
            });
        }

        if (badDates > 0)
            board.Warnings.Add(L.T("{0} datas não foram entendidas e ficaram sem prazo (use dd/mm/aaaa).", badDates));

        ImportText.FillFromTasks(board, missingColumn: !map.ContainsKey(ImportText.Field.Column));
        ImportText.TypeExtraFields(board);
        return board;
    }

    // UTF-8 estrito: arquivo em latin1/win-1252 cai na leitura em Latin1.
    private static string ReadText(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var bytes = buffer.ToArray();
        try
        {
            return new UTF8Encoding(false, throwOnInvalidBytes: true)
                .GetString(bytes).TrimStart('\uFEFF');
        }
        catch (DecoderFallbackException)
        {
            return Encoding.Latin1.GetString(bytes);
        }
    }

    // As linhas do arquivo; vírgula, tab ou ponto e vírgula por amostragem.
    public static List<List<string>> Rows(string text)
    {
        var delimiter = DetectDelimiter(text);
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    cell.Append(c);
                }
            }
            else if (c == '"' && cell.Length == 0)
            {
                quoted = true;
            }
            else if (c == delimiter)
            {
                row.Add(cell.ToString());
                cell.Clear();
            }
            else if (c is '\n' or '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                row.Add(cell.ToString());
                cell.Clear();
                rows.Add(row);
                row = [];
            }
            else
            {
                cell.Append(c);
            }
        }
        if (cell.Length > 0 || row.Count > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }
        return rows;
    }

    private static char DetectDelimiter(string text)
    {
        var counts = new Dictionary<char, int> { [';'] = 0, [','] = 0, ['\t'] = 0 };
        var quoted = false;
        foreach (var c in text)
        {
            if (c == '"')
                quoted = !quoted;
            else if (!quoted && c is '\n' or '\r')
                break; // só o que sai do cabeçalho ajuda a escolher
            else if (!quoted && counts.ContainsKey(c))
                counts[c]++;
        }
        return counts.MaxBy(kv => kv.Value).Key;
    }
}
