using Raltalix.Core.Api;
using Raltalix.Core.Enums;

namespace Raltalix.Core.Interfaces;

/// <summary>Says that something changed, so everybody watching can pick it up.</summary>
public interface IChangeFeed
{
    /// <summary>Everybody looking at this task.</summary>
    Task TaskChangedAsync(Guid taskId);

    /// <summary>Everybody looking at this board.</summary>
    Task BoardChangedAsync(Guid? boardId);

    /// <summary>Who boards you can see changed under you - a board shared or taken away.</summary>
    Task AccessChangedAsync(Guid userId);
}
