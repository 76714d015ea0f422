using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

/// <summary>Someone who can see a task, directly or through its board.</summary>
public record TaskPerson(Guid UserId, string Name, string Email, bool ViaBoard, AccessLevel Access, DateTime? PhotoUpdatedAt = null);

/// <summary>The people of a task as carried on its card.</summary>
public record PersonSummary(Guid UserId, string Name, bool ViaBoard);

/// <summary>A person one may share with.</summary>
public record Person(Guid UserId, string Name, string Email, DateTime? PhotoUpdatedAt = null);

/// <summary>A task or board shared with a person.</summary>
public record Share(Guid Id, ShareResourceType ResourceType, Guid ResourceId, Guid SharedWithUserId, SharePermission Permission, DateTime CreatedAt);

/// <summary>An e-mail invitation to a task or board that nobody has taken up yet.</summary>
public record PendingShare(string Email, SharePermission Permission, DateTime CreatedAt);

/// <summary>A person's account.</summary>
public class User
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? Language { get; set; }
    public string? PersonalBoardName { get; set; }
    public string? SsoProvider { get; set; }
    public string? SsoSubject { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>A workspace: a person's own, or an organization's.</summary>
public class Tenant
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public TenantKind Kind { get; set; }
    public DateTime CreatedAt { get; set; }
}
