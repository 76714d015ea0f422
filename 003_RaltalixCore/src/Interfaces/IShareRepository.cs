/*
 * Storage contract for sharing a typed resource with a user at a permission, plus pending e-mail
 * invitations for people without an account. Every call names the resource by its type and id, so
 * tasks and boards share one set of operations.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;

namespace Raltalix.Core.Interfaces;

public interface IShareRepository
{
    Task<List<Share>> GetSharesForResourceAsync(ShareResourceType resourceType, Guid resourceId);
    /// <summary>
    /// What the caller has been given, for one resource type.
    /// </summary>
    Task<List<Share>> GetSharedWithMeAsync(ShareResourceType resourceType);
    Task<Share> ShareAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId, SharePermission permission);
    Task RevokeAsync(ShareResourceType resourceType, Guid resourceId, Guid sharedWithUserId);

    /// <summary>Invites somebody who has no account yet — see <see cref="PendingShare"/>. An account with this e-mail
    /// is shared with at once instead, which <c>granted</c> reports (G-163).</summary>
    Task<(bool granted, string email)> InviteEmailAsync(ShareResourceType resourceType, Guid resourceId, string email, SharePermission permission);

    Task<List<PendingShare>> GetPendingAsync(ShareResourceType resourceType, Guid resourceId);
    Task CancelPendingAsync(ShareResourceType resourceType, Guid resourceId, string email);
}
