namespace Raltalix.Core.Automations;

using Raltalix.Core.Enums;

/// <summary>The moment an automation watches a board for.</summary>
public enum AutomationTrigger
{
    /// <summary>A task created in the board.</summary>
    TaskCreated,

    /// <summary>A task put into the <see cref="BoardAutomation.Anchor"/> column.</summary>
    MovedToColumn,

    /// <summary>A task marked complete.</summary>
    Completed,

    /// <summary>A task's due date passed without it being completed.</summary>
    DuePassed
}

/// <summary>What a fired automation does to the task.</summary>
public enum AutomationAction
{
    /// <summary>Move the task to <see cref="BoardAutomation.TargetColumn"/>.</summary>
    MoveToColumn,

    /// <summary>Add the <see cref="BoardAutomation.TargetLabel"/> label.</summary>
    AddLabel,

    /// <summary>Set the task's priority to <see cref="BoardAutomation.TargetPriority"/>.</summary>
    SetPriority,

    /// <summary>Add the <see cref="BoardAutomation.TargetUserId"/> person as an owner.</summary>
    AddPerson,

    /// <summary>Set the due date to today plus <see cref="BoardAutomation.Value"/> days.</summary>
    SetDueInDays,

    /// <summary>Archive the task.</summary>
    Archive,

    /// <summary>Archive the task once it has sat in the <see cref="BoardAutomation.Anchor"/> column for <see cref="BoardAutomation.Value"/> days.</summary>
    ArchiveAfterDays
}
