namespace Raltalix.Core.Services;

/// <summary>
/// Um campo de TaskItem que uma alteração pode carregar — qualquer coisa menos a
/// coluna e a posição, que só se movem por MoveToColumnAsync/PlaceAsync.
/// </summary>
public enum TaskField
{
    /// <summary>
    /// Column and position are left out; only MoveToColumnAsync and PlaceAsync move them.
    /// </summary>
    Title,
    DueDate,
    Priority,
    Board,
    Recurrence,
    Description,
    CustomFields,
    StartDate,
}
