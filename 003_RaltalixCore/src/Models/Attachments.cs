using Raltalix.Core.Enums;

namespace Raltalix.Core.Models;

/// <summary>A file on a task, or on one of its comments.</summary>
public class TaskAttachment
{
    public Guid Id { get; set; }
    public Guid TaskId { get; set; }
    public Guid? CommentId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = "application/octet-stream";
    public long SizeBytes { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid UploadedByUserId { get; set; }
    public string UploadedByName { get; set; } = string.Empty;
    public AttachmentScanStatus ScanStatus { get; set; }
}

/// <summary>The largest file a task takes, and whether the plan is what sets it.</summary>
public record AttachmentLimit(long MaxBytes, bool ByPlan);

/// <summary>The reserved attachment and the address its bytes are sent to.</summary>
public record UploadTicket(Guid AttachmentId, Uri UploadUrl);
