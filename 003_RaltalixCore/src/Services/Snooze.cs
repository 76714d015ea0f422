/*
 * Computes a snoozed task's return date: tomorrow, or for any other option the following Monday.
 */
using Raltalix.Core.Models;
namespace Raltalix.Core.Services;

public static class Snooze
{
    /// <summary>
    /// Monday yields seven days rather than zero, so the task never returns today; Saturday (6)
    /// gives (1-6+7)%7 = 2.
    /// </summary>
    public static DateOnly Date(SnoozeOption option, DateOnly today) => option switch
    {
        SnoozeOption.Tomorrow => today.AddDays(1),
        _ => today.AddDays((1 - (int)today.DayOfWeek + 7) % 7 is 0 ? 7 : (1 - (int)today.DayOfWeek + 7) % 7),
    };
}
