using System.Globalization;
using System.Text;
using System.Xml;
using ExcelDataReader;
using ExcelDataReader.Exceptions;
using Raltalix.Core.Exceptions;
using L = Raltalix.Core.Localization.L;

namespace Raltalix.Core.Import;

/// <summary>O Excel (.xlsx) que o monday.com exporta de um quadro. Só a primeira planilha é lida, e as linhas seguem
/// o caminho de um CSV (<see cref="CsvImport.FromRows"/>), com as datas de planilha aceitas.</summary>
internal static class MondayImport
{
    // O ExcelDataReader pede a codificação 1252 ao ser criado, mesmo para .xlsx; no .NET ela vem deste provedor.
    static MondayImport() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public static ImportedBoard Read(Stream stream, string boardName)
    {
        var rows = new List<List<string>>();
        try
        {
            // O leitor anda pelo zip para trás e para a frente: um stream que só vai para a frente é copiado antes.
            using var copy = stream.CanSeek ? null : new MemoryStream();
            if (copy is not null)
            {
                stream.CopyTo(copy);
                copy.Position = 0;
            }
            using var reader = ExcelReaderFactory.CreateOpenXmlReader(copy ?? stream);
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Cell(reader.GetValue(i))).ToList());
        }
        catch (Exception e) when (e is ExcelReaderException or InvalidDataException or XmlException)
        {
            throw new DomainException(L.T("O arquivo não é uma planilha do Excel (.xlsx) válida."));
        }
        return CsvImport.FromRows(WithoutTitles(rows), boardName, ImportSource.Monday, allowSerialDates: true);
    }

    // O monday põe o nome do quadro acima do cabeçalho e, a cada grupo, uma linha só com o nome do grupo e o
    // cabeçalho de novo. Com um cabeçalho reconhecido, saem o que vem antes dele, as repetições e a linha de uma
    // célula logo antes de cada uma; sem cabeçalho reconhecido, as linhas vão como vieram.
    private static List<List<string>> WithoutTitles(List<List<string>> rows)
    {
        var at = rows.FindIndex(r => ImportText.MapHeaders(r).ContainsKey(ImportText.Field.Title));
        if (at < 0)
            return rows;
        var header = rows[at];
        bool IsHeader(int i) => i < rows.Count && rows[i].SequenceEqual(header);
        bool IsGroupTitle(int i) => IsHeader(i + 1) && rows[i].Count(c => !string.IsNullOrWhiteSpace(c)) <= 1;
        return rows.Where((_, i) => i == at || (i > at && !IsHeader(i) && !IsGroupTitle(i))).ToList();
    }

    // Célula como num CSV: datas em ISO, números em texto invariante (1234.5), para ImportText ler igual.
    private static string Cell(object? value) => value switch
    {
        null => "",
        DateTime d when d.TimeOfDay == TimeSpan.Zero => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        DateTime d => d.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };
}
