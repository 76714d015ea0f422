/*
 * Tells whether a live change touched a task, a board or access.
 */
namespace Raltalix.Core.Api;

public enum LiveChangeKind
{
    Task,
    Board,
    Access
}
