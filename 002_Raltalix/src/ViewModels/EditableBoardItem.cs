/*
 * Shared base for columns, labels and options in the board form. It holds a name and a color with
 * change notification, plus a generated SetColor command that lets a color picker pass the value
 * as the command parameter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace Raltalix.ViewModels;

/// <summary>
/// Base de um item editável no formulário de quadro: coluna, rótulo ou opção.
/// </summary>
public partial class EditableBoardItem : ObservableObject
{
    /// <summary>Vazio em coluna/rótulo nova; preenchido em opção de quadro vindo do backend.</summary>
    public Guid Id { get; init; }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _color;

    [RelayCommand]
    private void SetColor(string color) => Color = color;
}
