/*
 * Marks a board column as normal, done or a notes column.
 */
namespace Raltalix.Core.Enums;

public enum ColumnKind
{
    Normal,
    Done,
    Notes
}
