using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>Where labels and the boards they belong to are kept.</summary>
public interface ILabelRepository
{
    /// <summary>The labels for the named board only.</summary>
    Task<List<Label>> GetByBoardAsync(Guid? boardId);

    /// <summary>Every label the active scope keeps.</summary>
    Task<List<Label>> GetAllAsync();

    /// <summary>Saves the board-specific set in its entirety: labels that exist already keep their identity and are
    /// updated, new ones are added, and any that are gone are removed together with every task's use of them.
    ///
    /// It is the whole set rather than a diff because the client edits it as a whole and the order carries meaning;
    /// labels of other boards are untouched.</summary>
    Task SaveBoardAsync(Guid? boardId, IReadOnlyList<Label> labels);
}
