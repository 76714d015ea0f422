/*
 * Task priority; the underlying values rise from Low as 0 to High as 2.
 */
namespace Raltalix.Core.Enums;

public enum TaskPriority
{
    Low,
    Medium,
    High
}
