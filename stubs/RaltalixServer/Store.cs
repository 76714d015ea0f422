/*
 * Stand-in for the app's API server: everything it keeps, in plain lists and dictionaries guarded
 * by one lock. The repositories read and write here under Gate and hand out copies, so nothing
 * outside the lock holds a stored object. What a person may see is decided in one place
 * (CanSee), what they may change in another (RequireChange), and a task's counted fields,
 * blockers and people are filled in on every read (Populate).
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Templates;

namespace Raltalix.Server;

/// <summary>A password kept as a salted SHA-256 hash.</summary>
public record PasswordHash(byte[] Salt, byte[] Hash);

/// <summary>A one-time sign-in code handed out by connect/authorize, bound to the PKCE challenge.</summary>
public record AuthCode(Guid UserId, string ClientId, string RedirectUri, string Challenge, DateTime ExpiresAt);

/// <summary>The stand-in's whole state, in memory.</summary>
public sealed partial class Store
{
    /// <summary>The one lock every read and write of the store takes.</summary>
    public readonly object Gate = new();

    // Accounts and sign-in.
    public readonly List<User> Users = [];
    public readonly Dictionary<Guid, Tenant> Tenants = [];
    public readonly Dictionary<Guid, PasswordHash> Passwords = [];
    public readonly Dictionary<string, Guid> RefreshTokens = [];
    public readonly Dictionary<string, (Guid UserId, DateTime ExpiresAt)> AccessTokens = [];
    public readonly Dictionary<string, AuthCode> Codes = [];
    public readonly Dictionary<(Guid Tenant, DateOnly Month), int> AssistantActions = [];

    // Boards and what hangs off them.
    public readonly List<Board> Boards = [];
    public readonly List<BoardColumn> Columns = [];
    public readonly List<Label> Labels = [];
    public readonly List<BoardField> Fields = [];
    public readonly List<TaskItem> Tasks = [];
    public readonly List<ChecklistItem> ChecklistItems = [];
    public readonly List<TaskComment> Comments = [];
    public readonly List<ActivityLogEntry> Activity = [];
    public readonly List<BoardTemplate> Templates = [];

    /// <summary>A deep copy through the wire JSON, so callers never share a stored object.</summary>
    public static T Copy<T>(T value) =>
        JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(value, ApiJson.Options), ApiJson.Options)!;

    /// <summary>A random URL-safe token.</summary>
    public static string NewToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    public User? User(Guid id) => Users.FirstOrDefault(u => u.Id == id);

    public Guid TenantOf(Guid userId) => User(userId)?.TenantId ?? Guid.Empty;

    /// <summary>Who may see a board: its owner and whoever it is shared with.</summary>
    public bool CanSee(Guid userId, Board board) =>
        board.OwnerUserId == userId || SharedWith(userId, ShareResourceType.Board, board.Id) is not null;

    /// <summary>How someone may use a board they can see.</summary>
    public AccessLevel AccessTo(Guid userId, Board board) =>
        board.OwnerUserId == userId ? AccessLevel.Owner
            : SharedWith(userId, ShareResourceType.Board, board.Id) is { } permission ? Level(permission) : AccessLevel.None;

    /// <summary>Who may see a task: whoever sees its board, or its owner for the personal board, and whoever it is shared with.</summary>
    public bool CanSee(Guid userId, TaskItem task) =>
        (task.BoardId is { } boardId
            ? Boards.FirstOrDefault(b => b.Id == boardId) is { } board && CanSee(userId, board)
            : task.OwnerUserId == userId)
        || SharedWith(userId, ShareResourceType.Task, task.Id) is not null;

    /// <summary>
    /// Refuses a change to a task the person may only view: its board is shared with them to view,
    /// or the task alone is. An edit share of the task, the board's owner and its editors may change it.
    /// </summary>
    public void RequireChange(Guid userId, TaskItem task)
    {
        if (SharedWith(userId, ShareResourceType.Task, task.Id) != SharePermission.Edit
            && (task.BoardId is { } boardId
                ? Boards.FirstOrDefault(b => b.Id == boardId) is not { } board || AccessTo(userId, board) is AccessLevel.View or AccessLevel.None
                : task.OwnerUserId != userId))
            throw new UnauthorizedAccessException(L.T("Você não tem permissão para isso."));
    }

    /// <summary>A column is seen through its board, or by its owner on the personal board.</summary>
    public bool CanSee(Guid userId, BoardColumn column) =>
        column.BoardId is { } boardId
            ? Boards.FirstOrDefault(b => b.Id == boardId) is { } board && CanSee(userId, board)
            : column.OwnerUserId == userId;

    /// <summary>Whether a board id (null for the personal board) is one the person may see.</summary>
    public bool CanSeeBoard(Guid userId, Guid? boardId) =>
        boardId is not { } id || Boards.FirstOrDefault(b => b.Id == id) is { } board && CanSee(userId, board);

    /// <summary>The board as one viewer gets it: with its owner's name and their access.</summary>
    public Board ForViewer(Board stored, Guid userId)
    {
        var board = Copy(stored);
        board.OwnerName = User(stored.OwnerUserId)?.Name ?? string.Empty;
        board.Access = AccessTo(userId, stored);
        return board;
    }

    /// <summary>A copy of the task with its counted fields filled in.</summary>
    public TaskItem Populate(TaskItem stored)
    {
        var task = Copy(stored);
        var checklist = ChecklistItems.Where(i => i.TaskId == task.Id).ToList();
        task.ChecklistTotal = checklist.Count;
        task.ChecklistDone = checklist.Count(i => i.DoneAt is not null);
        var subtasks = Tasks.Where(t => t.ParentTaskId == task.Id && t.DeletedAt is null).ToList();
        task.SubtaskTotal = subtasks.Count;
        task.SubtaskDone = subtasks.Count(t => t.CompletedAt is not null);
        task.BlockedByIds = Dependencies.Where(d => d.TaskId == task.Id).Select(d => d.BlockedByTaskId).ToList();
        task.OpenBlockers = Tasks.Count(t => task.BlockedByIds.Contains(t.Id) && t.CompletedAt is null && t.DeletedAt is null);
        task.People = TaskPeople(stored).Where(p => p.Access != AccessLevel.Owner).Select(p => new PersonSummary(p.UserId, p.Name, p.ViaBoard)).ToList();
        return task;
    }

    /// <summary>The active columns of a board (null for someone's personal board), left to right.</summary>
    public List<BoardColumn> ColumnsOf(Guid? boardId, Guid ownerUserId) =>
        Columns.Where(c => c.BoardId == boardId && c.ArchivedAt is null && (boardId is not null || c.OwnerUserId == ownerUserId))
            .OrderBy(c => c.Position).ToList();

    /// <summary>The next position at the end of a column.</summary>
    public int EndOf(Guid columnId) =>
        Tasks.Where(t => t.ColumnId == columnId).Select(t => t.Position + 1).DefaultIfEmpty(0).Max();
}
