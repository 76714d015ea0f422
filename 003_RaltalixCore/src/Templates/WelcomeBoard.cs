/*
 * Assembles a complete ImportedBoard tagged ImportSource.Template from literal source strings,
 * passing every user-visible string through the local T helper. The nested Task helper builds each
 * starter task. It runs column, label and effort names through the same T call that names the
 * board's own columns, labels and field options, so a task's references match those definitions by
 * plain string equality. Every date is an offset from the supplied today, so the result depends
 * only on the three arguments and never on the clock.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Import;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Templates;

/// <summary>
/// The example board every new account starts with: one card per part of the product and a tip
/// inside each, written in plain language. Tasks, not a tutorial, and editable from day one.
/// Deliberately has no assignees, supporters or comments: a first board with the owner's own
/// account on every avatar says nothing about the product.
/// </summary>
public static class WelcomeBoard
{
    /// <summary>
    /// Callers choose today, so identical arguments always yield an identical board. siteUrl is
    /// used only as the format argument {0} inside task descriptions.
    /// </summary>
    public static ImportedBoard Build(string language, string siteUrl, DateOnly today)
    {
        // Captures language once, so every string in the board goes to L.In with the same language
        // value and any optional format args.
        string T(string text, params object[] args) => L.In(language, text, args);
        // Column, label and effort arrive as source text and are translated here, so each must be
        // spelled exactly like a name defined in the board below; a mismatch yields a task
        // pointing at a column, label or option the board lacks. Every description receives
        // siteUrl as an argument, but only text containing {0} uses it. A null label or effort
        // gives empty Labels or Fields, and a null checklist gives an empty list. Otherwise every
        // checklist item starts unchecked. The field key T("Esforço") must equal the field Name
        // built below.
        ImportedTask Task(string title, string column, string description, DateOnly? due = null,
            DateOnly? start = null, TaskPriority? priority = null, string? label = null, string? effort = null, string[]? checklist = null) => new()
        {
            Title = T(title),
            Column = T(column),
            Description = T(description, siteUrl),
            DueDate = due,
            StartDate = start,
            Priority = priority,
            Labels = label is null ? [] : [T(label)],
            Fields = effort is null ? [] : new() { [T("Esforço")] = T(effort) },
            Checklist = checklist?.Select(text => new ImportedChecklistItem(T(text), false)).ToList() ?? []
        };

        // Concluído is the only column with IsDone set, and the account-creation task is placed
        // there so one starter task is already finished. That task has no due date, so it gets no
        // deadline. Due offsets range from today to today plus ten days. For example, the timeline
        // task starts today and is due six days later, which gives it both dates. The first two
        // tasks' descriptions say they are due today, so their due: today arguments must stay in
        // step with that text.
        return new ImportedBoard
        {
            Name = T("Comece por aqui"),
            Source = ImportSource.Template,
            Columns =
            [
                new() { Name = T("A fazer") },
                new() { Name = T("Em andamento") },
                new() { Name = T("Concluído"), IsDone = true }
            ],
            Labels =
            [
                new() { Name = T("Dica"), Color = "#4D9DE0" },
                new() { Name = T("Experimente"), Color = "#3FA796" }
            ],
            Fields =
            [
                new()
                {
                    // The name and option names pass through the same T helper as the tasks'
                    // effort values. A task whose effort value is "Médio" therefore resolves to
                    // exactly the translated option listed here. ShowOnCard puts the chosen effort
                    // on every card. Each option pairs a translated name with a hex colour. The
                    // Pequeno colour is reused from the Experimente label.
                    Name = T("Esforço"), Type = FieldType.Select, ShowOnCard = true, Options =
                    [
                        new(T("Pequeno"), "#3FA796"),
                        new(T("Médio"), "#D9A44D"),
                        new(T("Grande"), "#D96C6C")
                    ]
                }
            ],
            Tasks =
            [
                Task("Arraste este cartão para a coluna Concluído", "Em andamento",
                    "Cada coluna é uma etapa do trabalho. Arraste os cartões entre elas; na última coluna, a tarefa fica concluída. Para mudar as colunas, use Configurar quadro, ao lado do nome do quadro.",
                    due: today, priority: TaskPriority.High, label: "Dica", effort: "Pequeno"),
                Task("Veja o Meu dia", "A fazer",
                    "No menu de quadros, Meu dia junta as suas tarefas de todos os quadros: as atrasadas, as de hoje, as de amanhã e as dos próximos dias. Esta tarefa vence hoje, então ela já está lá. Não vai dar hoje? Adie para amanhã ou para a próxima segunda.",
                    due: today, priority: null, label: "Dica", effort: "Pequeno"),
                Task("Escreva uma tarefa do jeito que você fala", "A fazer",
                    "No título de uma tarefa nova (ou no campo de adicionar no fim de uma coluna), escreva algo como \"Pagar a conta de luz amanhã !alta #casa\": o prazo, a prioridade e a etiqueta saem do texto. Também entende dias da semana (\"na sexta\") e datas (\"15/12\").",
                    due: today.AddDays(1), priority: null, label: "Experimente", effort: "Pequeno"),
                Task("No celular, deslize os cartões", "A fazer",
                    "Deslize um cartão para a direita para concluir, ou para a esquerda para adiar ou mudar de coluna; sempre dá para desfazer. Toque e segure para escolher várias tarefas de uma vez. Puxe a lista para baixo para atualizar.",
                    due: today.AddDays(2), priority: null, label: "Experimente", effort: "Pequeno"),
                Task("Peça ajuda à IA", "A fazer",
                    "Conecte o Raltalix ao Claude ou ao ChatGPT pelo robô no topo da tela. Depois, é só pedir: montar um quadro para um projeto, dividir uma tarefa grande em subtarefas, organizar a semana.",
                    due: today.AddDays(4), priority: null, label: "Experimente", effort: "Médio"),
                Task("Abra esta tarefa e marque os itens da checklist", "A fazer",
                    "Dentro da tarefa ficam a descrição, a checklist, os anexos, as pessoas e os comentários. Tudo o que muda aparece no histórico.",
                    due: today.AddDays(1), priority: null, label: "Dica", effort: "Pequeno",
                    checklist: ["Abrir a tarefa (toque ou clique no cartão)", "Marcar este item",
                        "Adicionar um item seu", "Escrever um comentário"]),
                Task("Instale o Raltalix no celular e no computador", "A fazer",
                    "Android, iPhone, Windows, macOS e Linux, além do navegador. Tudo sincronizado, com notificações de prazo e de menções. Os downloads estão em {0}",
                    due: today.AddDays(2), priority: null, label: "Dica", effort: "Pequeno"),
                Task("Crie uma etiqueta e um campo personalizado", "A fazer",
                    "Etiquetas e campos personalizados são por quadro, em Configurar quadro. O campo \"Esforço\" deste quadro é um exemplo; também há texto, número, dinheiro, data, link e pessoa.",
                    due: today.AddDays(3), priority: null, label: "Experimente", effort: "Médio"),
                Task("Veja esta tarefa na linha do tempo e no calendário", "A fazer",
                    "Troque a visualização: quadro, lista, calendário ou linha do tempo. Esta tarefa tem data de início e prazo, então na linha do tempo ela aparece como uma barra. Arraste a barra para mudar as datas.",
                    due: today.AddDays(6), start: today, priority: null, label: "Experimente", effort: "Médio"),
                Task("Convide alguém para um quadro", "A fazer",
                    "Compartilhe o quadro por e-mail: a pessoa vê as mesmas tarefas e vocês trabalham juntos, com comentários e menções (@nome). Dá para compartilhar uma tarefa só, também.",
                    due: today.AddDays(8), priority: TaskPriority.Low, label: "Experimente", effort: "Grande"),
                Task("Crie seu primeiro quadro de verdade", "A fazer",
                    "As contas do mês, um projeto, a viagem, a mudança de casa. Comece de um modelo pronto (Novo quadro) ou importe do Trello. Quando este quadro de exemplo não servir mais, apague-o em Configurar quadro.",
                    due: today.AddDays(10), priority: TaskPriority.High, label: "Experimente", effort: "Grande"),
                Task("Criar sua conta no Raltalix", "Concluído",
                    "Pronto. Esta já está feita.", priority: null, effort: "Pequeno")
            ]
        };
    }
}
