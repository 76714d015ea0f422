using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

/// <summary>
/// Acesso a dados de compartilhamento. Não é filtrado pela RLS — RLS de
/// shares entraria em recursão.
/// </summary>
public interface IShareRepository
{
    /// <summary>
    /// Not filtered by RLS, so callers must check that the current user may see the resource before
    /// returning its shares.
    /// </summary>
    Task<List<Share>> GetSharesForResourceAsync(ShareResourceType resourceType, Guid resourceId);
    Task<List<Share>> GetSharedWithMeAsync(ShareResourceType resourceType);
    /// <summary>
    /// The permission is stored per resource and user; RevokeAsync uses the same three keys to undo
    /// it.
    /// </summary>
    Task<Share> ShareAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId, SharePermission permission);
    Task RevokeAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId);

}
