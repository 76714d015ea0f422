/*
 * Turns a CSV stream into an ImportedBoard. Bytes are decoded strictly as UTF-8, or as Latin-1 if
 * they are not valid UTF-8. The text is split into rows of cells, with quote handling and a
 * delimiter guessed from the first line. FromRows then treats the first non-blank row as the
 * header. Recognised columns fill task properties, and any other named column becomes a per-task
 * custom field. Rows without a title are dropped, and unparseable dates are counted into one
 * warning. FromRows takes rows and an allowSerialDates flag, so callers that already have rows can
 * use it too.
 */
using System.Text;
using Raltalix.Core.Enums;
using Raltalix.Core.Exceptions;
using L = Raltalix.Core.Localization.L;

namespace Raltalix.Core.Import;

/// <summary>Planilha em CSV (ou delimitada por ponto e vírgula ou tab) com o cabeçalho na primeira linha não vazia.
/// Não tem checklists nem comentários — cada coluna que não for reconhecida vira campo personalizado.</summary>
internal static class CsvImport
{
    public static ImportedBoard Read(Stream stream, string boardName)
        => FromRows(Rows(ReadText(stream)), boardName, ImportSource.Csv, false);

    public static ImportedBoard FromRows(List<List<string>> rows, string boardName,
        ImportSource source, bool allowSerialDates)
    {
        // Leading blank rows are skipped, so the header is the first row with any non-whitespace
        // cell.
        var headerIndex = rows.FindIndex(r => r.Any(c => !string.IsNullOrWhiteSpace(c)));
        if (headerIndex < 0)
            throw new DomainException(L.T("A planilha está vazia."));

        var headers = rows[headerIndex];
        var map = ImportText.MapHeaders(headers);
        var board = new ImportedBoard { Name = boardName, Source = source };
        if (!map.ContainsKey(ImportText.Field.Title))
        {
            // The fallback maps the title to column 0, which also keeps that column out of the
            // extra fields below.
            map[ImportText.Field.Title] = 0;
            board.Warnings.Add(L.T("Nenhuma coluna de título reconhecida (como \"Título\" ou \"Nome\"): usando \"{0}\".", headers[0]));
        }

        // Extra columns are those with a non-blank header whose index is not mapped to a known
        // field.
        var extra = headers.Select((h, i) => (Name: h, Index: i))
            .Where(h => !string.IsNullOrWhiteSpace(h.Name) && !map.ContainsValue(h.Index)).ToList();
        var badDates = 0;
        foreach (var row in rows.Skip(headerIndex + 1))
        {
            var title = Cell(row, ImportText.Field.Title);
            // A row is skipped when its title cell is missing (a short row or unmapped field) or
            // when Clean yields null.
            if (title is null) continue;
            var rawDate = Cell(row, ImportText.Field.DueDate);
            var due = ImportText.ParseDate(rawDate, allowSerialDates);
            // Only a date cell that is present but not understood is counted; an empty date is
            // not.
            if (rawDate is not null && due is null) badDates++;

            // Fields drops blank cells and indexes past a short row; if two headers trim to the
            // same name, DistinctBy keeps the first column.
            board.Tasks.Add(new ImportedTask
            {
                Title = title,
                Description = ImportText.WithRequester(Cell(row, ImportText.Field.Description), Cell(row, ImportText.Field.Requester)),
                Column = Cell(row, ImportText.Field.Column),
                DueDate = due,
                Priority = ImportText.ParsePriority(Cell(row, ImportText.Field.Priority)) ?? TaskPriority.Medium,
                Labels = ImportText.SplitLabels(Cell(row, ImportText.Field.Labels)),
                Fields = extra.Where(h => h.Index < row.Count && !string.IsNullOrWhiteSpace(row[h.Index]))
                    .DistinctBy(h => h.Name.Trim())
                    .ToDictionary(h => h.Name.Trim(), h => row[h.Index].Trim())
            });
        }

        if (badDates > 0)
            board.Warnings.Add(L.T("{0} datas não foram entendidas e ficaram sem prazo (use dd/mm/aaaa).", badDates));
        // A default column is requested only when the header had no recognised column field.
        ImportText.FillFromTasks(board, addDefaultColumn: !map.ContainsKey(ImportText.Field.Column));
        ImportText.TypeExtraFields(board);
        return board;

        // Rows may be ragged, so an index past the row's end gives null instead of throwing.
        string? Cell(List<string> row, ImportText.Field field)
            => map.TryGetValue(field, out var i) && i < row.Count ? ImportText.Clean(row[i]) : null;
    }

    private static string ReadText(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        var bytes = buffer.ToArray();
        // throwOnInvalidBytes makes non-UTF-8 input raise DecoderFallbackException, which switches
        // decoding to Latin-1; on the UTF-8 path a leading BOM is trimmed.
        try { return new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true).GetString(bytes).TrimStart('\uFEFF'); }
        catch (DecoderFallbackException) { return Encoding.Latin1.GetString(bytes); }
    }

    /// <summary>Quebra o texto em linhas de células. Entende aspas e detecta o delimitador pela contagem na primeira linha.</summary>
    public static List<List<string>> Rows(string text)
    {
        var delimiter = DetectDelimiter(text);
        var rows = new List<List<string>>();
        var current = new List<string>();
        var cell = new StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (inQuotes)
            {
                // Inside quotes a doubled quote is one literal quote, so "a""b" gives a"b.
                if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') inQuotes = false;
                else cell.Append(c);
                continue;
            }

            // A quote opens quoting only at the start of a cell; elsewhere it is kept as text, and
            // text after a closing quote is appended, so "ab"c gives abc.
            if (c == '"' && cell.Length == 0) { inQuotes = true; continue; }
            if (c == delimiter) { current.Add(cell.ToString()); cell.Clear(); continue; }
            if (c == '\n' || c == '\r')
            {
                // CRLF counts as one break and a lone CR also ends a row; a blank line yields a
                // one-empty-cell row that FromRows later skips.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                current.Add(cell.ToString());
                cell.Clear();
                rows.Add(current);
                current = [];
                continue;
            }
            cell.Append(c);
        }

        // Flushes a last row with no trailing newline; text ending in a newline adds no empty row.
        if (cell.Length > 0 || current.Count > 0)
        {
            current.Add(cell.ToString());
            rows.Add(current);
        }

        return rows;
    }

    private static char DetectDelimiter(string text)
    {
        var counts = new Dictionary<char, int> { [';'] = 0, [','] = 0, ['\t'] = 0 };
        var inQuotes = false;
        foreach (var c in text)
        {
            // Quote toggling keeps delimiters and line breaks inside a quoted header from
            // counting.
            if (c == '"') { inQuotes = !inQuotes; continue; }
            if (!inQuotes && (c == '\n' || c == '\r')) break;
            if (!inQuotes && counts.ContainsKey(c)) counts[c]++;
        }
        // The most frequent candidate wins, e.g. a;b,c;d gives ';' (2) over ',' (1).
        return counts.MaxBy(kv => kv.Value).Key;
    }
}
