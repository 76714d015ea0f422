/*
 * Stand-in for the app's API server: what the store keeps about companies. A company is a tenant
 * of the Organization kind; its members are the users whose TenantId is that tenant. Beside it
 * the store keeps the company's domains, linked sign-in organizations and pending invitations, each
 * member's role (Member unless set) and who is deactivated. Callers hold Gate.
 */
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

/// <summary>A company's own settings.</summary>
public sealed class CompanySettings
{
    public List<CompanyDomain> Domains { get; } = [];
    public List<CompanySsoOrganization> SsoOrganizations { get; } = [];
    public bool RequireSso { get; set; }
}

/// <summary>An invitation to join a company, addressed to an e-mail.</summary>
public record CompanyInvite(Guid Id, Guid TenantId, string Email, Guid InvitedByUserId, DateTime CreatedAt);

public sealed partial class Store
{
    public readonly Dictionary<Guid, CompanySettings> Companies = [];
    public readonly List<CompanyInvite> CompanyInvites = [];
    public readonly Dictionary<Guid, UserRole> Roles = [];
    public readonly HashSet<Guid> Deactivated = [];

    public UserRole RoleOf(Guid userId) => Roles.GetValueOrDefault(userId);

    /// <summary>
    /// Leaves a person's boards and personal board behind in the workspace they are leaving: they
    /// are kept under that workspace's id, where nobody signs in, and the person starts over with the
    /// default personal columns.
    /// </summary>
    public void LeaveBehind(User user, DateTime now)
    {
        var left = user.TenantId;
        foreach (var board in Boards.Where(b => b.OwnerUserId == user.Id))
            board.OwnerUserId = left;
        foreach (var task in Tasks.Where(t => t.BoardId is null && t.OwnerUserId == user.Id))
            task.OwnerUserId = left;
        foreach (var column in Columns.Where(c => c.BoardId is null && c.OwnerUserId == user.Id))
            column.OwnerUserId = left;
        foreach (var label in Labels.Where(l => l.BoardId is null && l.OwnerUserId == user.Id))
            label.OwnerUserId = left;
        foreach (var field in Fields.Where(f => f.BoardId is null && f.OwnerUserId == user.Id))
            field.OwnerUserId = left;
        var position = 0;
        foreach (var (name, isDone) in DefaultBoardTemplate.Columns)
            Columns.Add(new BoardColumn
            {
                Id = Guid.NewGuid(), OwnerUserId = user.Id, Name = name, IsDone = isDone, Position = position++,
                CreatedAt = now, UpdatedAt = now,
            });
    }
}
