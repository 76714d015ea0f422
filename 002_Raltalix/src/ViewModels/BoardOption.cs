/*
 * Represents one switcher entry: a real board, the personal backlog (null id), or one of three
 * aggregate cards (all boards, My Day, shared with me). The constructor treats My Day and the
 * shared card as aggregate too, so Scope returns TaskScope.All for all three cards and a
 * single-board scope otherwise. Access controls the sharing and permission flags. The static
 * factories build the personal and aggregate entries with a null id and the default Owner access.
 */
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

/// <summary>
/// Quadro selecionável, no switcher da barra lateral e no formulário de tarefa.
/// </summary>
public class BoardOption : ObservableObject
{
    private string _ownerName;
    private string _name;

    /// <summary>
    /// Access defaults to Owner, so entries built without it count as owned and allow task
    /// creation.
    /// </summary>
    public BoardOption(Guid? boardId, string name, bool isAllBoards = false, AccessLevel access = AccessLevel.Owner, string ownerName = null,
        bool isMyDay = false, bool isSharedTasks = false)
    {
        _ownerName = ownerName;
        BoardId = boardId;
        _name = name;
        // Setting IsAllBoards for My Day and shared cards makes IsPersonal false and Scope All for
        // them; IsMyDay and IsSharedTasks are what tell them apart.
        IsAllBoards = isAllBoards || isMyDay || isSharedTasks;
        IsMyDay = isMyDay;
        IsSharedTasks = isSharedTasks;
        Access = access;
    }

    public Guid? BoardId { get; }

    /// <summary>
    /// Only Name can change and raise notification; the flags and Access are fixed at construction,
    /// so derived properties never need notifying.
    /// </summary>
    public string Name { get => _name; set => SetProperty(ref _name, value); }

    /// <summary>Card agregado "Todos os quadros" no switcher: escopo TaskScope.All.</summary>
    public bool IsAllBoards { get; }

    /// <summary>Visão transversal do Meu Dia: tarefas marcadas na minha lista pessoal.</summary>
    public bool IsMyDay { get; }

    /// <summary>Visão transversal das tarefas de quadros compartilhados comigo.</summary>
    public bool IsSharedTasks { get; }

    public AccessLevel Access { get; }

    /// <summary>Quadro alheio compartilhado comigo, direto ou via workspace.</summary>
    public bool IsShared => Access != AccessLevel.Owner;

    /// <summary>
    /// Empty for owned boards; otherwise the owner name fills the {0} placeholder of the localized
    /// text, and it may be null when none was given.
    /// </summary>
    public string SharedBy => IsShared ? L.T("Compartilhado por {0}", _ownerName) : string.Empty;

    /// <summary>Editor cria tarefa; vizualizador não.</summary>
    public bool CanCreateTasks => Access != AccessLevel.View;

    public bool IsOwner => Access == AccessLevel.Owner;

    /// <summary>
    /// Example: new BoardOption(id, "X") gives Board(id), MyDay() gives All because isMyDay sets
    /// IsAllBoards, and Personal() gives Board(null).
    /// </summary>
    public TaskScope Scope => IsAllBoards ? TaskScope.All : TaskScope.Board(BoardId);

    /// <summary>Quadro pessoal: sem id de quadro e fora dos cards agregados.</summary>
    public bool IsPersonal => !BoardId.HasValue && !IsAllBoards;

    /// <summary>Nome do quadro pessoal: o do cliente (Config) ou "Meu Quadro" se não houver.</summary>
    public static string PersonalName(string customName)
        => string.IsNullOrWhiteSpace(customName) ? L.T("Meu Quadro") : customName.Trim();

    /// <summary>Backlog do usuário (board null): a entrada nativa do switcher.</summary>
    public static BoardOption Personal(string customName = null) => new(null, PersonalName(customName));

    /// <summary>Card agregado: todas as tarefas do titular visíveis.</summary>
    public static BoardOption AllBoards() => new(null, L.T("Todos os quadros"), isAllBoards: true);

    /// <summary>Card do Meu Dia: escopo All filtrado a MyDayDate.</summary>
    public static BoardOption MyDay() => new(null, L.T("Meu dia"), isMyDay: true);

    /// <summary>Card de quadros compartilhados comigo: escopo All filtrado a quadros alheios.</summary>
    public static BoardOption SharedTasks() => new(null, L.T("Compartilhadas comigo"), isSharedTasks: true);
}
