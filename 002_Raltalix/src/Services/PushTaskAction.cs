/*
 * Lists the two actions on a task: completing or snoozing it.
 */
namespace Raltalix.Services;

public enum PushTaskAction
{
    Complete,
    Snooze
}
