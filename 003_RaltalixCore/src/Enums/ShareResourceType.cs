/*
 * Tells whether a share applies to a task or to a board.
 */
namespace Raltalix.Core.Enums;

public enum ShareResourceType
{
    Task,
    Board
}
