/*
 * Edits one board's columns, labels and custom fields in the collections it inherits: LoadAsync
 * fetches them, Fill copies them into editable rows, and SaveAsync sends them all in one call
 * before closing. Leaving, archiving, deleting and moving a column act on the service at once,
 * after a confirmation dialog. Each of these sets a flag (Saved, LeftBoard, BoardArchived,
 * ColumnsMoved) that the parent reads after the window closes to decide what to reload. The
 * automation, integration and template commands only raise events, so the parent does that work.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

/// <summary>Editor do quadro: nome, colunas, etiquetas e campos, tudo em memória até Salvar.</summary>
public partial class BoardSettingsViewModel : BoardStructureViewModel
{
    /// <summary>
    /// The board being edited. When its BoardId is null, leaving, archiving and deleting return
    /// without doing anything.
    /// </summary>
    private readonly BoardOption _board;
    /// <summary>
    /// The boards a column can be moved to. The index returned by the chooser points into this
    /// list, so the names shown must keep the same order.
    /// </summary>
    private readonly IReadOnlyList<BoardOption> _otherBoards;
    private readonly IBoardQueries _queries;
    private readonly IBoardService _boards;
    private readonly IPeopleService _people;
    private readonly Guid _userId;

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private bool _canSaveAsTemplate;

    /// <summary>
    /// Nothing is read here: the host calls LoadAsync. A created board gets its People editor;
    /// the personal board gets none.
    /// </summary>
    public BoardSettingsViewModel(BoardOption board, IReadOnlyList<BoardOption> otherBoards, IBoardQueries queries,
        IBoardService boards, IPeopleService people, Guid userId, IDialogService dialogs) : base(dialogs)
    {
        _board = board;
        _otherBoards = otherBoards;
        _queries = queries;
        _boards = boards;
        _people = people;
        _userId = userId;
        _name = board.Name;
        if (board.BoardId is { } boardId)
            PeopleEditor = PeopleEditorViewModel.ForBoard(people, dialogs, userId, boardId, board.Name);
    }

    /// <summary>Quadro criado (board_created), não o pessoal.</summary>
    public bool IsCreatedBoard => _board.BoardId is not null;

    /// <summary>O usuário é dono do quadro.</summary>
    public bool IsOwner => _board.IsOwner;
    /// <summary>Quadro compartilhado com o usuário por outra pessoa.</summary>
    public bool IsGuest => !_board.IsOwner;
    /// <summary>Quem compartilhou o quadro.</summary>
    public string? SharedBy => _board.SharedBy;

    /// <summary>Só o board_created tem a aba de Pessoas.</summary>
    public bool HasPeople => IsCreatedBoard;

    /// <summary>
    /// Only the owner of a created board gets automations. Guests and the personal board do not.
    /// </summary>
    public bool CanAutomate => IsOwner && IsCreatedBoard;

    /// <summary>Pede ao pai para abrir as automações do quadro.</summary>
    public event EventHandler? AutomationsRequested;

    /// <summary>Pede ao pai para abrir as integrações do quadro.</summary>
    public event EventHandler? IntegrationsRequested;

    /// <summary>Pede ao pai para salvar o quadro como modelo.</summary>
    public event EventHandler? SaveTemplateRequested;

    /// <summary>
    /// These commands only raise events. With no subscriber, nothing happens.
    /// </summary>
    [RelayCommand] private void OpenAutomations() => AutomationsRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void OpenIntegrations() => IntegrationsRequested?.Invoke(this, EventArgs.Empty);
    [RelayCommand] private void SaveAsTemplate() => SaveTemplateRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>O editor de Pessoas do quadro; null quando o quadro não tem essa aba.</summary>
    public PeopleEditorViewModel? PeopleEditor { get; }

    /// <summary>Saiu do quadro compartilhado: o pai recarrega as caixas.</summary>
    public bool LeftBoard { get; private set; }

    [RelayCommand]
    private async Task LeaveBoardAsync()
    {
        // Returns quietly when there is no id or the user declines the confirmation.
        var id = _board.BoardId;
        if (id is null) return;
        if (!await Dialogs.ConfirmAsync(L.T("Sair do quadro \"{0}\"? Ele e as tarefas dele deixam de aparecer para você.", _board.Name), L.T("Sair")))
            return;
        // Removes the current user's own share. If this throws, LeftBoard stays false and the
        // window stays open.
        await _people.UnshareBoardAsync(id.Value, _userId);
        LeftBoard = true;
        Close();
    }

    /// <summary>Há outro quadro para onde mover colunas.</summary>
    public override bool CanMoveColumns => _otherBoards.Count > 0;

    /// <summary>
    /// Owners and guests see different titles.
    /// </summary>
    public override string Title => IsOwner ? L.T("Configurar quadro") : L.T("Quadro compartilhado");

    /// <summary>O nome do quadro.</summary>
    public string DisplayName => _board.Name;

    /// <summary>O nome do Personal depois de salvar; null no board_created ou se o nome ficou vazio.</summary>
    public string? PersonalBoardName { get; private set; }

    /// <summary>O nome digitado para o Personal; vazio se for o padrão "Meu Quadro".</summary>
    private string? PersonalNameToSave => !string.IsNullOrWhiteSpace(Name) && Name.Trim() != L.T("Meu Quadro")
        ? Name.Trim()
        : "";

    /// <summary>True depois de salvar: a janela pai recarrega os dados da view.</summary>
    public bool Saved { get; private set; }

    /// <summary>Mover uma coluna inteira é ação imediata no servidor, não depende de Salvar.</summary>
    public bool ColumnsMoved { get; private set; }

    /// <summary>Arquivado ou excluído: a janela pai recarrega.</summary>
    public bool BoardArchived { get; private set; }

    /// <summary>Preenche com as colunas, etiquetas e campos do quadro.</summary>
    public void Fill(IEnumerable<BoardColumn> columns, IEnumerable<Label> labels,
                     IEnumerable<Raltalix.Core.Models.BoardField> fields)
    {
        // Fill appends and never clears, so calling it twice duplicates every column, label and
        // field.
        foreach (var c in columns) Columns.Add(new EditableColumn { Id = c.Id, Name = c.Name, Color = c.Color, Kind = ColumnKindOption.For(c.Kind), MaxTasks = c.MaxTasks });
        foreach (var l in labels) Labels.Add(new EditableLabel { Id = l.Id, Name = l.Name, Color = l.Color });
        foreach (var f in fields) Fields.Add(EditableField.From(f));
    }

    [RelayCommand]
    private async Task LoadPeopleAsync()
    {
        // Without a People tab the editor is null and this finishes at once. That lets LoadAsync
        // await it like the other loads.
        if (PeopleEditor is not null)
            await PeopleEditor.LoadAsync();
    }

    /// <summary>Carrega as pessoas, colunas, etiquetas e campos do quadro ao mesmo tempo.</summary>
    public async Task LoadAsync()
    {
        var board = TaskScope.Board(_board.BoardId);
        // The four loads run concurrently. The people load fills its own editor, not the shared
        // collections.
        var peopleTask = LoadPeopleAsync();
        var columnsTask = _queries.GetColumnsAsync(board);
        var labelsTask = _queries.GetLabelsAsync(board);
        var fieldsTask = _queries.GetFieldsAsync(board);
        // If any load fails, the exception comes out here and Fill is never called, so the editor
        // stays empty.
        await Task.WhenAll(peopleTask, columnsTask, labelsTask, fieldsTask);
        // Reading Result is non-blocking because WhenAll has already finished every task.
        Fill(columnsTask.Result, labelsTask.Result, fieldsTask.Result);
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Clears the previous error so a successful retry leaves no stale message.
        ErrorMessage = null;
        // A created board sends Name as typed. The personal board sends the trimmed name, or ""
        // when it is blank or the localized default; for example "  Casa " becomes "Casa" and "Meu
        // Quadro" becomes "".
        var settings = new BoardSettings(IsCreatedBoard ? Name : PersonalNameToSave,
            Columns.Select(c => new BoardColumn
            {
                Id = c.Id, Name = c.Name, Color = c.Color, Kind = c.Kind.Kind, MaxTasks = c.MaxTasks,
            }).ToList(),
            Labels.Select(l => new Label { Id = l.Id, Name = l.Name, Color = l.Color }).ToList(),
            Fields.Select(f => f.ToField()).ToList());
        try
        {
            // Flags are set and the window closes only after this call succeeds. A user-facing
            // error is shown and the window stays open, while any other exception propagates.
            await _boards.SaveAsync(_board.BoardId, settings);
            // Null for created boards. For the personal board the "" sent for a default or blank
            // name also becomes null, so the parent keeps its default.
            PersonalBoardName = IsCreatedBoard ? null : settings.BoardName is { Length: > 0 } n ? n : null;
            Saved = true;
            Close();
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { ErrorMessage = ex.Message; }
    }

    /// <summary>Arquiva o quadro, depois de confirmar, e fecha.</summary>
    [RelayCommand]
    private async Task ArchiveBoardAsync()
    {
        var boardId = _board.BoardId;
        if (boardId is null) return;
        if (!await Dialogs.ConfirmAsync(L.T("Arquivar o quadro \"{0}\"? Ele e as tarefas dele deixam de aparecer.", DisplayName), L.T("Arquivar quadro")))
            return;
        // The flag is set only after the archive succeeds.
        await _boards.ArchiveBoardAsync(boardId.Value);
        BoardArchived = true;
        Close();
    }

    /// <summary>Exclui o quadro de vez, com as tarefas dele, também as arquivadas, depois da
    /// confirmação de exclusão, e fecha.</summary>
    [RelayCommand]
    private async Task DeleteBoardAsync()
    {
        var boardId = _board.BoardId;
        if (boardId is null) return;
        if (!await Services.DeleteConfirmation.ConfirmDeleteAsync(Dialogs,
                L.T("Excluir o quadro \"{0}\"? Todas as tarefas dele, também as arquivadas, serão apagadas com os comentários, anexos e histórico, e quem tem acesso ao quadro deixa de vê-lo. Não dá para desfazer.", DisplayName),
                L.T("Excluir quadro")))
            return;
        // Deletion reuses the BoardArchived flag because the parent reloads the same way in both
        // cases.
        await _boards.DeleteBoardAsync(boardId.Value);
        BoardArchived = true;
        Close();
    }

    protected override async Task MoveColumnToOtherBoardAsync(EditableColumn column)
    {
        // An empty Guid marks a column added here and not yet saved. It has no server id, so it
        // cannot be moved.
        if (column.Id == Guid.Empty)
        {
            ErrorMessage = L.T("Salve o quadro antes de mover uma coluna nova.");
            return;
        }
        var choice = await Dialogs.ChooseAsync("Mover \"" + column.Name + "\"",
            L.T("A coluna vai para o fim do quadro escolhido, com todas as tarefas dela."),
            _otherBoards.Select(b => b.Name).ToList(), L.T("Mover"));
        // A null choice means the dialog was cancelled. Otherwise i indexes _otherBoards.
        if (choice is not { } i) return;
        ErrorMessage = null;
        try
        {
            // The move happens at once on the service, separately from Save. Other unsaved edits
            // in this window stay pending.
            await _boards.MoveColumnAsync(column.Id, _otherBoards[i].BoardId);
            // The row is removed locally only after the move succeeds. ColumnsMoved makes the
            // parent reload even if the user closes without saving.
            Columns.Remove(column);
            ColumnsMoved = true;
        }
        catch (Exception ex) when (ErrorReporter.IsUserFacing(ex)) { ErrorMessage = ex.Message; }
    }
}
