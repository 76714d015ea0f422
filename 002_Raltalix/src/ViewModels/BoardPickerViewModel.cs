/*
 * Sheet that lists the boards, marks the current one, and records what the user did before it
 * closes: a chosen board, a request to create a board, or a request to import. Each command sets
 * its result and then closes the sheet, so the caller reads Chosen, CreateBoardRequested and
 * ImportRequested after the sheet closes.
 */
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Localization;
using System.Collections.Generic;
using System.Linq;

namespace Raltalix.ViewModels;

/// <summary>Item da folha de quadros, que marca o escolhido atualmente.</summary>
public sealed record BoardPickerItem(BoardOption Board, bool IsCurrent);

/// <summary>
/// Folha para escolher o quadro a exibir.
/// </summary>
public partial class BoardPickerViewModel : SheetViewModel
{
    public override string Title => L.T("Quadros");

    /// <summary>Texto de limite do plano (null se pode criar ilimitado); desabilita "+ Novo quadro".</summary>
    public string BoardLimitText { get; }

    /// <summary>
    /// A non-null limit text disables both creating and importing through the commands' CanExecute.
    /// </summary>
    public bool CanCreateBoards => BoardLimitText == null;

    public IReadOnlyList<BoardPickerItem> Items { get; }

    public BoardOption Chosen { get; private set; }

    public bool CreateBoardRequested { get; private set; }

    public bool ImportRequested { get; private set; }

    public BoardPickerViewModel(IReadOnlyList<BoardOption> boards, BoardOption current, string boardLimitText = null)
    {
        BoardLimitText = boardLimitText;
        // The current board is matched by reference, so it must be the same instance as the one in
        // the list; an equal copy is not marked.
        Items = boards.Select(b => new BoardPickerItem(b, ReferenceEquals(b, current))).ToList();
    }

    [RelayCommand(CanExecute = nameof(CanCreateBoards))]
    private void Import()
    {
        ImportRequested = true;
        Close();
    }

    [RelayCommand]
    private void Choose(BoardPickerItem item)
    {
        Chosen = item.Board;
        Close();
    }

    [RelayCommand(CanExecute = nameof(CanCreateBoards))]
    private void CreateBoard()
    {
        CreateBoardRequested = true;
        Close();
    }
}
