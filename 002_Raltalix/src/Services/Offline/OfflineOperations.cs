/*
 * Defines the kinds of queued offline operation and the record stored for each one, which
 * OfflineSync reads and the store edits by Id. One record type serves every kind, so most fields
 * are set only for some kinds.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Raltalix.Services.Offline;

/// <summary>
/// Tipo de uma operação que o usuário fez enquanto o servidor não respondia, guardada na fila
/// para ser enviada quando a conexão voltar.
/// </summary>
public enum OfflineOperationKind {
    CreateTask,
    UpdateTask,
    AssignTask,
    CompleteTask,
    ReopenTask,
    SetCompletedOn,
    ArchiveTask,
    RestoreTask,
    DeleteTask,
    MoveTask,
    PlaceTask,
    ChecklistAdd,
    ChecklistRename,
    ChecklistSetDone,
    ChecklistDelete,
    CommentAdd,
    CommentEdit,
    CommentDelete,
    CommentWithFiles,
}

public class OfflineOperation {
    public Guid Id { get; set; } = Guid.NewGuid();
    public OfflineOperationKind Kind { get; set; }
    public Guid TaskId { get; set; }
    /// <summary>
    /// Checklist item or comment acted on, or the anchor task for PlaceTask; it may hold a
    /// temporary id until mapped.
    /// </summary>
    public Guid? ItemId { get; set; }
    public Guid? ReplyToId { get; set; }
    public Guid? ColumnId { get; set; }
    /// <summary>
    /// Target state for ChecklistSetDone; for CommentWithFiles, it marks that the comment was
    /// already created.
    /// </summary>
    public bool Done { get; set; }
    public string? Text { get; set; }
    public JsonNode? NewTask { get; set; }
    /// <summary>
    /// Deserialized into TaskChanges with ApiJson.Options when sent, as NewTask is into NewTask.
    /// </summary>
    public JsonNode? Changes { get; set; }
    public Guid? UserId { get; set; }
    public DateOnly? Date { get; set; }
    public List<OfflineStoredFile> Files { get; set; } = new();
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Description { get; set; } = string.Empty;
}
