/*
 * Stand-in for the app's API server: what the store keeps about working together. Shares of tasks
 * and boards (and e-mail invitations to addresses with no account yet, taken up when an account
 * with that e-mail is registered), task dependencies, comment reactions and earlier wordings,
 * attachments with their bytes (and the key their links are signed with), notifications and their
 * preferences, board automations, and the plan of a workspace. Every account is on the free plan:
 * nothing here sets a plan, only a test's own code can. Callers hold Gate.
 */
using System.Security.Cryptography;
using Raltalix.Core.Automations;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Plans;

namespace Raltalix.Server;

/// <summary>An e-mail invitation to a task or board that nobody has taken up yet.</summary>
public record PendingInvite(ShareResourceType ResourceType, Guid ResourceId, string Email, SharePermission Permission, DateTime CreatedAt);

/// <summary>TaskId waits for BlockedByTaskId.</summary>
public record Dependency(Guid TaskId, Guid BlockedByTaskId);

/// <summary>One person's emoji on a comment.</summary>
public record Reaction(Guid CommentId, Guid UserId, string Emoji);

/// <summary>What a comment said before an edit.</summary>
public record StoredRevision(Guid CommentId, string Body, DateTime ReplacedAt);

/// <summary>An attachment, the key its bytes are kept under, and whether its upload was confirmed.</summary>
public sealed class StoredAttachment
{
    public required TaskAttachment Attachment { get; init; }
    public required string Key { get; init; }
    public bool Available { get; set; }
    public DateTime? DeletedAt { get; set; }
}

/// <summary>A notification in one person's inbox.</summary>
public record StoredNotification(Guid UserId, Notification Notification);

public sealed partial class Store
{
    public readonly List<Share> Shares = [];
    public readonly List<PendingInvite> Invites = [];
    public readonly List<Dependency> Dependencies = [];
    public readonly List<Reaction> Reactions = [];
    public readonly List<StoredRevision> Revisions = [];
    public readonly List<StoredAttachment> Attachments = [];
    public readonly Dictionary<string, byte[]> Files = [];
    public readonly byte[] StorageSecret = RandomNumberGenerator.GetBytes(32);
    public readonly List<StoredNotification> Notifications = [];
    public readonly Dictionary<(Guid UserId, NotificationType Type), NotificationPreference> NotificationPreferences = [];
    public readonly List<BoardAutomation> Automations = [];
    public readonly HashSet<(Guid AutomationId, Guid TaskId)> AutomationRuns = [];
    public readonly Dictionary<Guid, TenantPlan> Plans = [];

    /// <summary>The permission a person was given on a task or board, or null.</summary>
    public SharePermission? SharedWith(Guid userId, ShareResourceType type, Guid resourceId) =>
        Shares.FirstOrDefault(s => s.ResourceType == type && s.ResourceId == resourceId && s.SharedWithUserId == userId)?.Permission;

    public static AccessLevel Level(SharePermission permission) =>
        permission == SharePermission.Edit ? AccessLevel.Edit : AccessLevel.View;

    /// <summary>The board's owner, then everyone it is shared with.</summary>
    public List<TaskPerson> BoardPeople(Board board)
    {
        var people = new List<TaskPerson>();
        if (User(board.OwnerUserId) is { } owner)
            people.Add(new TaskPerson(owner.Id, owner.Name, owner.Email, false, AccessLevel.Owner));
        foreach (var share in Shares.Where(s => s.ResourceType == ShareResourceType.Board && s.ResourceId == board.Id))
            if (User(share.SharedWithUserId) is { } user && people.All(p => p.UserId != user.Id))
                people.Add(new TaskPerson(user.Id, user.Name, user.Email, false, Level(share.Permission)));
        return people;
    }

    /// <summary>Whoever the task is shared with, then its board's people (or its owner on the personal board).</summary>
    public List<TaskPerson> TaskPeople(TaskItem task)
    {
        var people = new List<TaskPerson>();
        foreach (var share in Shares.Where(s => s.ResourceType == ShareResourceType.Task && s.ResourceId == task.Id))
            if (User(share.SharedWithUserId) is { } user)
                people.Add(new TaskPerson(user.Id, user.Name, user.Email, false, Level(share.Permission)));
        IEnumerable<TaskPerson> around = task.BoardId is { } boardId
            ? Boards.FirstOrDefault(b => b.Id == boardId) is { } board ? BoardPeople(board).Select(p => p with { ViaBoard = true }) : []
            : User(task.OwnerUserId) is { } owner ? [new TaskPerson(owner.Id, owner.Name, owner.Email, false, AccessLevel.Owner)] : [];
        people.AddRange(around.Where(p => people.All(q => q.UserId != p.UserId)));
        return people;
    }

    /// <summary>The workspace a task counts against: its board owner's, or its own owner's.</summary>
    public Guid TenantOfTask(TaskItem task) =>
        TenantOf(task.BoardId is { } boardId ? Boards.FirstOrDefault(b => b.Id == boardId)?.OwnerUserId ?? task.OwnerUserId : task.OwnerUserId);

    /// <summary>A new account takes up the invitations sent to its e-mail.</summary>
    public void TakeInvites(User user, DateTime now)
    {
        foreach (var invite in Invites.Where(i => string.Equals(i.Email, user.Email, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            Shares.Add(new Share(Guid.NewGuid(), invite.ResourceType, invite.ResourceId, user.Id, invite.Permission, now));
            Invites.Remove(invite);
        }
    }

    /// <summary>Drops what hangs off tasks that are gone for good.</summary>
    public void ForgetTasks(IReadOnlySet<Guid> taskIds)
    {
        Shares.RemoveAll(s => s.ResourceType == ShareResourceType.Task && taskIds.Contains(s.ResourceId));
        Invites.RemoveAll(i => i.ResourceType == ShareResourceType.Task && taskIds.Contains(i.ResourceId));
        Dependencies.RemoveAll(d => taskIds.Contains(d.TaskId) || taskIds.Contains(d.BlockedByTaskId));
        foreach (var attachment in Attachments.Where(a => taskIds.Contains(a.Attachment.TaskId)).ToList())
        {
            Files.Remove(attachment.Key);
            Attachments.Remove(attachment);
        }
    }
}
