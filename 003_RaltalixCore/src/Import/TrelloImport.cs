/*
 * Turns a Trello board export (JSON) into an ImportedBoard. The whole stream is parsed first, and
 * it must have "lists" and "cards" arrays. Open lists become columns in position order, and
 * labels, checklists and commentCard actions are collected into lookups keyed by Trello id. Cards
 * then become tasks, ordered by column and position, and take their labels, checklist items and
 * comments from those lookups. Cards with no kept column are counted, and that count, a full
 * action export and any custom fields each add a warning; every JSON read goes through Property,
 * where a missing or mistyped value counts as absent.
 */
using System.Text.Json;
using Raltalix.Core.Exceptions;
using L = Raltalix.Core.Localization.L;

namespace Raltalix.Core.Import;

/// <summary>O JSON que o Trello exporta de um quadro (Menu → Imprimir, exportar e compartilhar → Exportar como JSON).
/// Listas viram colunas, cartões viram tarefas, com etiquetas, checklists e comentários. Listas arquivadas ficam de
/// fora com os seus cartões; cartões arquivados vêm arquivados.</summary>
internal static class TrelloImport
{
    // O Trello exporta no máximo essa quantidade de ações, e os comentários são ações.
    private const int MaxExportedActions = 1000;

    public static ImportedBoard Read(Stream stream)
    {
        JsonElement root;
        try
        {
            using var document = JsonDocument.Parse(stream);
            // Clone gives a root that does not depend on the document, so it stays usable after
            // the using disposes the document.
            root = document.RootElement.Clone();
        }
        catch (JsonException)
        {
            throw NotTrello();
        }
        // Valid JSON without both arrays raises the same error as JSON that does not parse.
        if (root.ValueKind != JsonValueKind.Object || !IsArray(root, "lists") || !IsArray(root, "cards"))
            throw NotTrello();

        var board = new ImportedBoard
        {
            Name = ImportText.Clean(Text(root, "name")) ?? L.T("Quadro do Trello"),
            Source = ImportSource.Trello,
        };

        // Listas na ordem do quadro. O Trello aceita duas listas com o mesmo nome; aqui a tarefa aponta para a
        // coluna pelo nome, então a repetida ganha um número.
        var columns = new Dictionary<string, ImportedColumn>();
        foreach (var list in Items(root, "lists").Where(l => !Flag(l, "closed")).OrderBy(Position))
        {
            var written = ImportText.Clean(Text(list, "name")) ?? L.T("Sem nome");
            var name = written;
            // The match ignores case, so lists "Doing", "doing", "Doing" become "Doing", "doing
            // (2)" and "Doing (3)": for the third, "Doing (2)" clashes with "doing (2)" and n
            // moves on to 3.
            for (var n = 2; board.Columns.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                name = $"{written} ({n})";
            var column = new ImportedColumn { Name = name };
            board.Columns.Add(column);
            // A list without an id still becomes a column, but no card can reach it through this
            // map.
            if (Text(list, "id") is { } id)
                columns[id] = column;
        }

        // Etiqueta sem nome fica com o nome da cor; duas com o mesmo nome viram uma.
        var labels = new Dictionary<string, string>();
        foreach (var label in Items(root, "labels"))
        {
            var color = Color(Text(label, "color"));
            // A label is skipped if it has no id, or if it has neither a name nor one of the known
            // colors.
            if (Text(label, "id") is not { } id || (ImportText.Clean(Text(label, "name")) ?? color?.Name) is not { } name)
                continue;
            var kept = board.Labels.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (kept is null)
                board.Labels.Add(kept = new ImportedLabel { Name = name, Color = color?.Hex });
            // Ids of labels with the same name all point to the first label kept, with that
            // label's spelling and color.
            labels[id] = kept.Name;
        }

        // Checklists without an idCard fall under a null key, and a card id with no checklists
        // gets an empty group.
        var checklists = Items(root, "checklists").OrderBy(Position).ToLookup(c => Text(c, "idCard"));

        var actions = Items(root, "actions").ToList();
        var comments = new Dictionary<string, List<ImportedComment>>();
        foreach (var action in actions.Where(a => Text(a, "type") == "commentCard"))
        {
            // A comment needs a card id, non-blank text and a date that parses; any other comment
            // is dropped without a warning.
            if (Property(action, "data", JsonValueKind.Object) is not { } data
                || Property(data, "card", JsonValueKind.Object) is not { } card
                || Text(card, "id") is not { } cardId || ImportText.Clean(Text(data, "text")) is not { } text
                || Property(action, "date", JsonValueKind.String) is not { } date || !date.TryGetDateTime(out var at))
                continue;
            var author = Property(action, "memberCreator", JsonValueKind.Object) is { } member
                ? ImportText.Clean(Text(member, "fullName")) ?? ImportText.Clean(Text(member, "username"))
                : null;
            if (!comments.TryGetValue(cardId, out var list))
                comments[cardId] = list = [];
            list.Add(new ImportedComment(author ?? "Trello", text, at));
        }

        // Each column's place on the board. A card outside the map gets int.MaxValue, so it sorts
        // last.
        var order = board.Columns.Select((c, i) => (c, i)).ToDictionary(x => x.c, x => x.i);
        var leftOut = 0;
        foreach (var card in Items(root, "cards")
            .Select(c => (Card: c, Column: columns.GetValueOrDefault(Text(c, "idList") ?? "")))
            .OrderBy(c => c.Column is null ? int.MaxValue : order[c.Column]).ThenBy(c => Position(c.Card)))
        {
            // This happens when a card's list was archived, or its idList is missing or names no
            // kept list.
            if (card.Column is null)
            {
                leftOut++;
                continue;
            }
            var id = Text(card.Card, "id") ?? "";
            board.Tasks.Add(new ImportedTask
            {
                Title = ImportText.Clean(Text(card.Card, "name")) ?? L.T("Sem título"),
                Description = ImportText.Clean(Text(card.Card, "desc")),
                Column = card.Column.Name,
                DueDate = ImportText.ParseDate(Text(card.Card, "due"), allowSerialDates: false),
                StartDate = ImportText.ParseDate(Text(card.Card, "start"), allowSerialDates: false),
                Labels = Items(card.Card, "idLabels")
                    .Select(l => l.ValueKind == JsonValueKind.String ? labels.GetValueOrDefault(l.GetString()!) : null)
                    .OfType<string>().Distinct().ToList(),
                Checklist = checklists[id]
                    .SelectMany(c => Items(c, "checkItems").OrderBy(Position))
                    .Where(i => ImportText.Clean(Text(i, "name")) is not null)
                    .Select(i => new ImportedChecklistItem(ImportText.Clean(Text(i, "name"))!, Text(i, "state") == "complete"))
                    .ToList(),
                Comments = comments.GetValueOrDefault(id)?.OrderBy(c => c.CreatedAt).ToList() ?? [],
                Archived = Flag(card.Card, "closed"),
            });
        }

        if (leftOut > 0)
            board.Warnings.Add(L.T("{0} cartões de listas arquivadas ficaram de fora.", leftOut));
        // Reaching the cap means the export may be cut short, not that it surely was.
        if (actions.Count >= MaxExportedActions)
            board.Warnings.Add(L.T("O Trello exporta só as {0} ações mais recentes: comentários mais antigos podem ter ficado de fora.", MaxExportedActions));
        if (Items(root, "customFields").Any())
            board.Warnings.Add(L.T("Os campos personalizados do Trello não foram importados."));
        return board;
    }

    private static DomainException NotTrello() =>
        new(L.T("O arquivo não é um quadro exportado do Trello (Menu → Imprimir, exportar e compartilhar → Exportar como JSON)."));

    // As cores de etiqueta do Trello; as variações "_dark" e "_light" ficam com a cor base.
    private static (string Hex, string Name)? Color(string? trello) => trello?.Split('_')[0] switch
    {
        "green" => ("#61BD4F", L.T("Verde")),
        "yellow" => ("#F2D600", L.T("Amarelo")),
        "orange" => ("#FF9F1A", L.T("Laranja")),
        "red" => ("#EB5A46", L.T("Vermelho")),
        "purple" => ("#C377E0", L.T("Roxo")),
        "blue" => ("#0079BF", L.T("Azul")),
        "sky" => ("#00C2E0", L.T("Azul-claro")),
        "lime" => ("#51E898", L.T("Verde-limão")),
        "pink" => ("#FF78CB", L.T("Rosa")),
        "black" => ("#344563", L.T("Preto")),
        _ => null,
    };

    // Os leitores abaixo não confiam no formato: o que não for do tipo esperado conta como ausente.
    private static bool IsArray(JsonElement element, string name) =>
        Property(element, name, JsonValueKind.Array) is not null;

    private static IEnumerable<JsonElement> Items(JsonElement element, string name) =>
        IsArray(element, name) ? element.GetProperty(name).EnumerateArray() : [];

    private static string? Text(JsonElement element, string name) =>
        Property(element, name, JsonValueKind.String)?.GetString();

    private static bool Flag(JsonElement element, string name) =>
        Property(element, name, JsonValueKind.True) is not null;

    /// <summary>
    /// Items with no numeric pos sort as 0. OrderBy is stable, so among such items the file's order
    /// is kept.
    /// </summary>
    private static double Position(JsonElement element) =>
        Property(element, "pos", JsonValueKind.Number)?.GetDouble() ?? 0;

    /// <summary>
    /// Null when the element is not an object, the property is missing, or its kind differs. This
    /// is why Flag is true only for a literal JSON true.
    /// </summary>
    private static JsonElement? Property(JsonElement element, string name, JsonValueKind kind) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == kind
            ? value : null;
}
