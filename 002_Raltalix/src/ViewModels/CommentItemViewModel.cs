/*
 * One comment of the task's conversation as its row shows it: the author, when, the body (or the
 * "comment removed" note once deleted), the comment it answers, its files and reactions, and the
 * row's own states: sending, being edited or answered inline (Draft holds the text typed there),
 * and its edit history opened below it. The task sheet makes a new item when the comment changes;
 * only those states change on an item.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.ViewModels;

public partial class CommentItemViewModel : ObservableObject
{
    private readonly bool _canDelete;
    private readonly bool _canEdit;

    public CommentItemViewModel(TaskComment comment, AvatarViewModel avatar, bool isMine, bool canDelete, bool canEdit)
    {
        Comment = comment;
        Avatar = avatar;
        IsMine = isMine;
        _canDelete = canDelete;
        _canEdit = canEdit;
        Attachments = comment.Attachments.Select(a => new AttachmentItemViewModel(a, canDelete)).ToList();
    }

    public TaskComment Comment { get; }
    public AvatarViewModel Avatar { get; }
    public bool IsMine { get; }

    /// <summary>Shown before the server has it: it can be neither changed nor answered yet.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanInteract), nameof(CanEdit), nameof(CanDelete))]
    private bool _isSending;

    /// <summary>The server's id of a comment sent from here, once it answered.</summary>
    public Guid? SentId { get; set; }

    public string AuthorName => Comment.AuthorName;

    public string CreatedAtLabel => Comment.EditedAt is null
        ? NotificationItemViewModel.Relative(Comment.CreatedAt)
        : L.T("{0} · editado", NotificationItemViewModel.Relative(Comment.CreatedAt));

    public bool IsRemoved => Comment.DeletedAt is not null;
    public string? Body => IsRemoved ? L.T("comentário removido") : Comment.Body;

    public bool IsPinned => Comment.IsPinned;
    public string PinnedLabel => L.T("fixado");
    public string PinLabel => IsPinned ? L.T("Desafixar") : L.T("Fixar");

    /// <summary>React and answer: not while sending, not on a removed comment.</summary>
    public bool CanInteract => !IsSending && !IsRemoved;
    public bool CanEdit => _canEdit && CanInteract;
    public bool CanDelete => _canDelete && CanInteract;

    // ── The comment it answers ──
    public bool IsReply => Comment.ReplyToId is not null;
    /// <summary>The answered comment, when it is among those loaded; the sheet sets it.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ReplyToAuthor), nameof(ReplyToExcerpt))]
    private CommentItemViewModel? _replyTo;
    public string ReplyToAuthor => ReplyTo?.AuthorName ?? L.T("Resposta");
    /// <summary>The answered comment's first 120 characters as plain text.</summary>
    public string ReplyToExcerpt => ReplyTo?.Body is { } body ? Excerpt(RichText.ToPlain(body)) : string.Empty;

    // ── Files and reactions ──
    public IReadOnlyList<AttachmentItemViewModel> Attachments { get; }
    public bool HasAttachments => Comment.Attachments.Count > 0;
    public ObservableCollection<ReactionChip> Reactions { get; } = [];
    public bool HasReactions => Reactions.Count > 0;

    /// <summary>
    /// The chips of the comment's reactions for the reader <paramref name="me"/>, whose own ones the
    /// server marks as Mine.
    /// </summary>
    public void ShowReactions(Guid me)
    {
        Reactions.Clear();
        foreach (var reaction in Comment.Reactions)
            Reactions.Add(new ReactionChip(this, reaction.Emoji, reaction.Count, reaction.Mine));
        OnPropertyChanged(nameof(HasReactions));
    }

    // ── Inline edit and answer ──
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotEditing), nameof(InlineSendText))]
    private bool _isEditing;
    public bool IsNotEditing => !IsEditing;
    [ObservableProperty] private bool _isReplying;
    /// <summary>The text typed in the inline box, an edit or an answer.</summary>
    [ObservableProperty] private string _draft = string.Empty;
    public string InlineSendText => IsEditing ? L.T("Salvar") : L.T("Responder");

    // ── Edit history ──
    public bool HasRevisions => Comment.EditedAt is not null && !IsRemoved;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HistoryLabel))] private bool _isHistoryOpen;
    [ObservableProperty] private string? _historyError;
    public ObservableCollection<CommentRevisionItem> Revisions { get; } = [];
    public string HistoryLabel => IsHistoryOpen ? L.T("Esconder edições") : L.T("Ver edições");

    private static string Excerpt(string text) => text.Length <= 120 ? text : text[..120] + "…";
}

/// <summary>One emoji under a comment: how many reacted with it, and whether the reader did.</summary>
public class ReactionChip
{
    public ReactionChip(CommentItemViewModel item, string emoji, int count, bool isMine)
    {
        Item = item;
        Emoji = emoji;
        Count = count;
        IsMine = isMine;
    }

    public CommentItemViewModel Item { get; }
    public string Emoji { get; }
    public int Count { get; }
    public bool IsMine { get; }
    public string Tooltip => IsMine ? L.T("Você reagiu com {0}; toque para tirar", Emoji) : L.T("Reagir com {0}", Emoji);
}

/// <summary>What a comment said before one of its edits.</summary>
public class CommentRevisionItem
{
    public CommentRevisionItem(CommentRevision revision) => Revision = revision;

    public CommentRevision Revision { get; }
    public string Header => L.T("Até {0}", L.ShortDateTime(Revision.ReplacedAt.ToLocalTime()));
    public string Body => Revision.Body;
}
