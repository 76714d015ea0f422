/*
 * Wraps task-tracker models for binding in the task view. ChecklistItemViewModel copies a
 * checklist item into observable properties and keeps a separate EditText for inline editing. The
 * attachment, history and assignee wrappers are read-only and derive display text from their model
 * when it is read or constructed. PendingFile holds a name, a size and a stream factory for a file
 * that has not been uploaded yet, and reuses the attachment size formatter.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Enums;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.ViewModels;

public partial class ChecklistItemViewModel : ObservableObject
{
    public ChecklistItemViewModel(ChecklistItem item) => Update(item);

    public ChecklistItem Item { get; private set; } = null!;
    [ObservableProperty] private string _text = string.Empty;
    [ObservableProperty] private bool _isDone;
    [ObservableProperty] private bool _isEditing;
    [ObservableProperty] private string _editText = string.Empty;

    /// <summary>
    /// Can be called again with a fresh model to refresh the item in place, and the generated
    /// setters raise change notifications for the bound view.
    /// </summary>
    public void Update(ChecklistItem item)
    {
        Item = item;
        Text = item.Text;
        IsDone = item.IsDone;
        // EditText is replaced only when no edit is in progress, so a refresh never overwrites
        // text the user is typing.
        if (!IsEditing) EditText = item.Text;
    }
}

/// <summary>A file already attached to a task (view-side wrapper).</summary>
public class AttachmentItemViewModel
{
    public AttachmentItemViewModel(TaskAttachment attachment, bool canDelete)
    {
        Attachment = attachment;
        CanDelete = canDelete;
    }

    public TaskAttachment Attachment { get; }
    public string FileName => Attachment.FileName;
    /// <summary>
    /// Builds the metadata line from the formatted size, the uploader's name and the upload time
    /// converted to local time.
    /// </summary>
    public string Meta => $"{FormatSize(Attachment.SizeBytes)} · {Attachment.UploadedByName} · {L.LongDateTime(Attachment.CreatedAt.ToLocalTime())}";
    public bool CanDelete { get; }
    public string Size => FormatSize(Attachment.SizeBytes);

    /// <summary>True for raster images (not SVG) that are not flagged as infected.</summary>
    public bool IsImage => Attachment.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)
                           && !Attachment.ContentType.Contains("svg", StringComparison.OrdinalIgnoreCase)
                           && Attachment.ScanStatus != AttachmentScanStatus.Blocked;

    /// <summary>Identity for the inline thumbnail; empty when the attachment is not a previewable image.</summary>
    public Guid PreviewId => IsImage ? Attachment.Id : Guid.Empty;

    /// <summary>
    /// Uses binary steps and at most one decimal. For example, 512 gives "512 B", 1536 gives "1.5
    /// KB" and 1048576 gives "1 MB". There is no larger unit, so sizes of a gigabyte or more are
    /// still shown in MB.
    /// </summary>
    public static string FormatSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
        _ => $"{bytes / (1024.0 * 1024):0.#} MB"
    };
}

/// <summary>A read-only row in the task's change timeline.</summary>
public class HistoryItemViewModel
{
    public HistoryItemViewModel(ActivityLogEntry entry)
    {
        Entry = entry;
        When = L.ShortDateTime(entry.CreatedAt.ToLocalTime());
        // A null description becomes empty text.
        Text = entry.Description ?? string.Empty;
    }

    public ActivityLogEntry Entry { get; }
    public string When { get; }
    public string Text { get; }
}

/// <summary>An entry in the task's assignee picker, with an optional avatar.</summary>
public class AssigneeOption
{
    public AssigneeOption(Guid? userId, string name, AvatarViewModel? avatar)
    {
        UserId = userId;
        Name = name;
        Avatar = avatar;
    }

    public Guid? UserId { get; }
    public string Name { get; }
    public AvatarViewModel? Avatar { get; }
    public bool HasAvatar => Avatar != null;
}

/// <summary>
/// A file staged in the new-task form, not yet uploaded. <c>Open</c> yields the file's content stream.
/// </summary>
public class PendingFile
{
    public PendingFile(string name, long sizeBytes, Func<Task<Stream>> open)
    {
        Name = name;
        SizeBytes = sizeBytes;
        Open = open;
    }

    public string Name { get; }
    public long SizeBytes { get; }
    /// <summary>
    /// The factory is only stored here and is never called in this file.
    /// </summary>
    public Func<Task<Stream>> Open { get; }
    public string Size => AttachmentItemViewModel.FormatSize(SizeBytes);
}
