/*
 * Stand-in for the app's API server: what the store keeps about a person's own account beyond
 * sign-in. API tokens (only their hash), the calendar feed's token hash, the profile photo, the
 * feedback sent, registered push devices (kept; nothing is pushed) and the apps connected through
 * connect/authorize. Raltalix's own desktop app (client id raltalix-desktop) is not a connected
 * app. Forget drops an account with all it owns apart from its boards, which the caller deletes
 * first. Callers hold Gate.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

/// <summary>An API token as kept: whose, what the list shows, and the hash a presented token is matched by.</summary>
public record StoredApiToken(Guid UserId, ApiTokenInfo Info, string Hash);

public record StoredPhoto(byte[] Bytes, string ContentType, DateTime UpdatedAt);

public record StoredFeedback(Guid UserId, FeedbackRequest Feedback, DateTime CreatedAt);

public record PushDevice(Guid Id, Guid UserId, PushPlatform Platform, string Token, string? AppVersion, DateTime RegisteredAt);

/// <summary>An app a person let in through connect/authorize.</summary>
public record AppGrant(string Id, Guid UserId, string ClientId, DateTime ConnectedAt);

public sealed partial class Store
{
    /// <summary>The client id of Raltalix's own app, which is never listed as a connected app.</summary>
    public const string AppClientId = "raltalix-desktop";

    public readonly List<StoredApiToken> ApiTokens = [];
    public readonly Dictionary<Guid, string> CalendarFeeds = [];
    public readonly Dictionary<Guid, StoredPhoto> Photos = [];
    public readonly List<StoredFeedback> Feedback = [];
    public readonly List<PushDevice> PushDevices = [];
    public readonly List<AppGrant> AppGrants = [];

    /// <summary>Records (or renews) another app's access to a person's account.</summary>
    public void Connect(Guid userId, string clientId, DateTime now)
    {
        if (clientId == AppClientId)
            return;
        AppGrants.RemoveAll(g => g.UserId == userId && g.ClientId == clientId);
        AppGrants.Add(new AppGrant(NewToken()[..16], userId, clientId, now));
    }

    /// <summary>Whether the app may still act for the person: Raltalix's own always, another while connected.</summary>
    public bool IsConnected(Guid userId, string clientId) =>
        clientId == AppClientId || AppGrants.Any(g => g.UserId == userId && g.ClientId == clientId);

    /// <summary>Ends every session of a person.</summary>
    public void SignOut(Guid userId)
    {
        foreach (var token in AccessTokens.Where(t => t.Value.UserId == userId).Select(t => t.Key).ToList())
            AccessTokens.Remove(token);
        foreach (var token in RefreshTokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
            RefreshTokens.Remove(token);
    }

    /// <summary>Drops the account and what it owns outside boards: its personal board, templates and settings.</summary>
    public void Forget(Guid userId)
    {
        var user = User(userId)!;
        var personal = Tasks.Where(t => t.BoardId is null && t.OwnerUserId == userId).Select(t => t.Id).ToHashSet();
        Tasks.RemoveAll(t => personal.Contains(t.Id));
        ChecklistItems.RemoveAll(i => personal.Contains(i.TaskId));
        Comments.RemoveAll(c => personal.Contains(c.TaskId));
        Activity.RemoveAll(e => personal.Contains(e.TaskId));
        ForgetTasks(personal);
        Columns.RemoveAll(c => c.BoardId is null && c.OwnerUserId == userId);
        Labels.RemoveAll(l => l.BoardId is null && l.OwnerUserId == userId);
        Fields.RemoveAll(f => f.BoardId is null && f.OwnerUserId == userId);
        Templates.RemoveAll(t => t.OwnerUserId == userId);
        SignOut(userId);
        Codes.Where(c => c.Value.UserId == userId).Select(c => c.Key).ToList().ForEach(code => Codes.Remove(code));
        Passwords.Remove(userId);
        ApiTokens.RemoveAll(t => t.UserId == userId);
        CalendarFeeds.Remove(userId);
        Photos.Remove(userId);
        PushDevices.RemoveAll(d => d.UserId == userId);
        AppGrants.RemoveAll(g => g.UserId == userId);
        Roles.Remove(userId);
        Deactivated.Remove(userId);
        if (Tenants.TryGetValue(user.TenantId, out var tenant) && tenant.Kind == TenantKind.Personal)
            Tenants.Remove(user.TenantId);
        Users.Remove(user);
    }
}
