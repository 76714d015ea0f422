using System.Globalization;
using System.Text;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using L = Raltalix.Core.Localization.L;

namespace Raltalix.Core.Import;

/// <summary>O texto das planilhas (CSV e monday) lido como o Raltalix entende: cabeçalhos em português, inglês e
/// espanhol, datas, prioridades e etiquetas; e, no fim, as colunas, etiquetas e campos do quadro montados a partir
/// das tarefas lidas.</summary>
internal static class ImportText
{
    public enum Field { Title, Description, Requester, Column, DueDate, Priority, Labels }

    // Nomes de cabeçalho já normalizados (sem acento, minúsculos), como o Jira, o Redmine, o monday e as planilhas
    // os escrevem. Do mais específico ao mais genérico: quando duas colunas servem ao mesmo campo, fica a do nome que
    // vem antes aqui, e a outra vira campo personalizado.
    private static readonly (Field Field, string[] Names)[] HeaderNames =
    [
        (Field.Title, ["titulo", "title", "summary", "resumo", "resumen", "subject", "assunto", "asunto",
            "tarefa", "task", "tarea", "nome", "name", "nombre", "item", "elemento", "cartao", "card"]),
        (Field.Description, ["descricao", "description", "descripcion", "detalhes", "details", "detalles",
            "notas", "notes", "observacoes", "observaciones"]),
        (Field.Requester, ["solicitante", "requester", "requested by", "solicitado por", "reporter", "relator",
            "informador", "informante", "author", "autor", "created by", "criado por", "creado por"]),
        (Field.Column, ["coluna", "column", "columna", "status", "situacao", "estado", "lista", "list",
            "etapa", "stage", "fase", "phase"]),
        (Field.DueDate, ["prazo", "due date", "due", "data de vencimento", "vencimento", "fecha de vencimiento",
            "vencimiento", "data limite", "fecha limite", "deadline", "data prevista", "data de entrega",
            "fecha de entrega", "entrega", "data", "date", "fecha"]),
        (Field.Priority, ["prioridade", "priority", "prioridad", "urgencia", "urgency"]),
        (Field.Labels, ["etiquetas", "etiqueta", "labels", "label", "tags", "tag", "marcadores",
            "categorias", "categoria", "categories", "category"]),
    ];

    // Redmine (Baixa/Normal/Alta/Urgente/Imediata), Jira (Lowest…Highest, e o antigo Trivial…Blocker) e monday
    // (Low/Medium/High/Critical) em pt, en e es.
    private static readonly Dictionary<string, TaskPriority> Priorities = new[]
    {
        (TaskPriority.High, new[] { "alta", "alto", "high", "highest", "urgente", "urgent", "critica", "critico",
            "critical", "blocker", "bloqueante", "bloqueador", "imediata", "inmediata", "immediate", "muito alta",
            "muy alta", "maxima" }),
        (TaskPriority.Medium, ["media", "medio", "medium", "normal", "moderada", "moderado", "moderate", "major"]),
        (TaskPriority.Low, ["baixa", "baixo", "low", "lowest", "baja", "bajo", "minima", "minor", "trivial",
            "muito baixa", "muy baja"]),
    }.SelectMany(p => p.Item2.Select(name => (name, p.Item1))).ToDictionary(p => p.name, p => p.Item2);

    // Status que já querem dizer "feito": a coluna vem marcada como de concluídas (dá para desmarcar na tela).
    private static readonly HashSet<string> DoneNames =
    [
        "concluido", "concluida", "concluidas", "concluidos", "feito", "finalizado", "encerrado", "fechado",
        "resolvido", "done", "closed", "resolved", "completed", "complete", "hecho", "terminado", "completado",
        "cerrado", "resuelto",
    ];

    // Datas com o dia primeiro (a dica do aviso é dd/mm/aaaa); "d/MMM/yy" é o padrão do Jira ("10/May/24").
    private static readonly string[] DayFirstFormats =
        ["d/M/yyyy", "d-M-yyyy", "d.M.yyyy", "d/M/yy", "d-M-yy", "d.M.yy", "d/MMM/yy", "d/MMM/yyyy", "yyyy/M/d"];

    private const int MaxOptions = 10;

    /// <summary>Coluna da planilha de cada campo conhecido. Cada coluna serve a um campo só; as que sobram são
    /// campos personalizados.</summary>
    public static Dictionary<Field, int> MapHeaders(List<string> headers)
    {
        var names = headers.Select(Normalize).ToList();
        var map = new Dictionary<Field, int>();
        foreach (var (field, known) in HeaderNames)
        {
            var index = known
                .SelectMany(name => Enumerable.Range(0, names.Count).Where(i => names[i] == name))
                .FirstOrDefault(i => !map.ContainsValue(i), -1);
            if (index >= 0)
                map[field] = index;
        }
        return map;
    }

    /// <summary>Sem espaços nas pontas; vazio vira null.</summary>
    public static string? Clean(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// yyyy-MM-dd (with or without a time; with an offset such as "Z", the local day), dd/MM/yyyy and
    /// its - and . variants, dd/MM/yy and Jira's dd/MMM/yy. A time after a space is ignored. With
    /// <paramref name="allowSerialDates"/>, a number is a spreadsheet day serial (Excel: 45292 = 2024-01-01).
    /// Null when empty or not understood.
    /// </summary>
    public static DateOnly? ParseDate(string? text, bool allowSerialDates)
    {
        if (Clean(text) is not { } s)
            return null;
        if (allowSerialDates && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var serial))
            return serial is >= 1 and < 2958466 ? DateOnly.FromDateTime(DateTime.FromOADate(serial)) : null;
        if (s.Length >= 10 && DateOnly.TryParseExact(s[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var iso))
        {
            // Com fuso, o DateTime já vem no horário daqui; sem fuso, vale o dia escrito.
            return s.Length > 10 && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var at)
                ? DateOnly.FromDateTime(at) : iso;
        }
        return DateOnly.TryParseExact(s.Split(' ')[0], DayFirstFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date : null;
    }

    /// <summary>Alta/high/urgente…, média/normal…, baixa/low… Null quando vazio ou desconhecido.</summary>
    public static TaskPriority? ParsePriority(string? text) =>
        Clean(text) is { } s && Priorities.TryGetValue(Normalize(s), out var priority) ? priority : null;

    /// <summary>Etiquetas separadas por vírgula, ponto e vírgula ou barra vertical, sem repetir.</summary>
    public static List<string> SplitLabels(string? text) =>
        Clean(text) is { } s
            ? s.Split([',', ';', '|'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList()
            : [];

    /// <summary>O Raltalix não tem solicitante: ele vai numa linha no fim da descrição.</summary>
    public static string? WithRequester(string? description, string? requester)
    {
        if (requester is null)
            return description;
        var line = L.T("Solicitante: {0}", requester);
        return description is null ? line : $"{description}\n\n{line}";
    }

    /// <summary>
    /// Builds the board's columns, labels and fields from what the tasks name. Columns come in the
    /// order the tasks first use them; a task with no column goes to a default column ("A fazer",
    /// placed first), which is also created when <paramref name="addDefaultColumn"/> is set. Column and
    /// label names match case-insensitively, and each task is rewritten to the spelling kept. Every
    /// extra field name becomes a Text field, typed afterwards by <see cref="TypeExtraFields"/>.
    /// </summary>
    public static void FillFromTasks(ImportedBoard board, bool addDefaultColumn)
    {
        var columns = new Dictionary<string, ImportedColumn>(StringComparer.OrdinalIgnoreCase);
        foreach (var column in board.Columns)
            columns.TryAdd(column.Name, column);
        if (addDefaultColumn || board.Tasks.Any(t => t.Column is null))
        {
            var name = L.T("A fazer");
            if (!columns.ContainsKey(name))
            {
                columns[name] = new ImportedColumn { Name = name };
                board.Columns.Insert(0, columns[name]);
            }
            foreach (var task in board.Tasks.Where(t => t.Column is null))
                task.Column = name;
        }

        var labels = new Dictionary<string, ImportedLabel>(StringComparer.OrdinalIgnoreCase);
        foreach (var label in board.Labels)
            labels.TryAdd(label.Name, label);

        foreach (var task in board.Tasks)
        {
            if (!columns.TryGetValue(task.Column!, out var column))
            {
                column = new ImportedColumn { Name = task.Column!, IsDone = DoneNames.Contains(Normalize(task.Column!)) };
                columns[column.Name] = column;
                board.Columns.Add(column);
            }
            task.Column = column.Name;
            task.Labels = task.Labels.Select(LabelName).Distinct().ToList();
        }

        foreach (var name in board.Tasks.SelectMany(t => t.Fields.Keys).Distinct())
        {
            if (!board.Fields.Any(f => f.Name == name))
                board.Fields.Add(new ImportedField { Name = name, Type = FieldType.Text });
        }

        string LabelName(string name)
        {
            if (!labels.TryGetValue(name, out var label))
            {
                label = new ImportedLabel { Name = name };
                labels[name] = label;
                board.Labels.Add(label);
            }
            return label.Name;
        }
    }

    /// <summary>
    /// Gives each still-Text field the type its values fit: all numbers → Number, all dates → Date,
    /// all http(s) links → Link, a few values that repeat → Select with those options; otherwise it
    /// stays Text. Number and Date values are rewritten to invariant text (1234.5, yyyy-MM-dd), and
    /// Select values to the spelling of their option.
    /// </summary>
    public static void TypeExtraFields(ImportedBoard board)
    {
        foreach (var field in board.Fields.Where(f => f.Type == FieldType.Text))
        {
            var tasks = board.Tasks.Where(t => t.Fields.ContainsKey(field.Name)).ToList();
            var values = tasks.Select(t => t.Fields[field.Name]).ToList();
            if (values.Count == 0)
                continue;

            if (values.All(v => ParseNumber(v) is not null))
            {
                field.Type = FieldType.Number;
                foreach (var task in tasks)
                    task.Fields[field.Name] = ParseNumber(task.Fields[field.Name])!.Value.ToString(CultureInfo.InvariantCulture);
            }
            else if (values.All(v => ParseDate(v, allowSerialDates: false) is not null))
            {
                field.Type = FieldType.Date;
                foreach (var task in tasks)
                    task.Fields[field.Name] = ParseDate(task.Fields[field.Name], false)!.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else if (values.All(IsLink))
            {
                field.Type = FieldType.Link;
            }
            else if (values.Distinct(StringComparer.OrdinalIgnoreCase).ToList() is var distinct
                && distinct.Count <= MaxOptions && distinct.Count * 2 <= values.Count && distinct.All(v => v.Length <= 50))
            {
                field.Type = FieldType.Select;
                field.Options = distinct.Select(v => new ImportedOption(v, null)).ToList();
                foreach (var task in tasks)
                    task.Fields[field.Name] = distinct.First(v => string.Equals(v, task.Fields[field.Name], StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    // "1234,5", "1.234,56", "1,234.56", "-3". O último separador é o decimal, a não ser que se repita ("1.234.567");
    // o outro é de milhar. Um separador sozinho é sempre o decimal: "1.500" é 1,5, como vem do .xlsx.
    private static decimal? ParseNumber(string text)
    {
        var s = text.Replace(" ", "").Replace("\u00A0", "");
        if (s.Length == 0 || !s.All(c => char.IsAsciiDigit(c) || c is '.' or ',' or '-' or '+'))
            return null;
        var last = s.LastIndexOfAny(['.', ',']);
        var mark = last < 0 ? '.' : s[last];
        var thousands = last >= 0 && s.Count(c => c == mark) > 1;
        var decimalMark = thousands ? (mark == '.' ? ',' : '.') : mark;
        var invariant = s.Replace(decimalMark == '.' ? "," : ".", "").Replace(decimalMark, '.');
        return decimal.TryParse(invariant, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture, out var number) ? number : null;
    }

    private static bool IsLink(string text) =>
        Uri.TryCreate(text.Trim(), UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https";

    // Sem acento, minúsculo, e o que não for letra nem dígito vira um espaço só: "Data de Início:" → "data de inicio".
    private static string Normalize(string text)
    {
        var normalized = new StringBuilder();
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue;
            if (char.IsLetterOrDigit(c))
                normalized.Append(char.ToLowerInvariant(c));
            else if (normalized.Length > 0 && normalized[^1] != ' ')
                normalized.Append(' ');
        }
        return normalized.ToString().TrimEnd();
    }
}
