/*
 * Sets how often something recurs, from daily up to yearly.
 */
namespace Raltalix.Core.Enums;

public enum RecurrenceFrequency
{
    Daily,
    Weekdays,
    Weekly,
    Monthly,
    Yearly
}
