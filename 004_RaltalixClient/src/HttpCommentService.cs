/*
 * Implements ICommentService by turning each comment operation into one web API request through
 * the shared ApiClient. Comment history is read in pages, limited by a count and an optional
 * timestamp cursor, and pinning and reactions return the resulting comment.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

public sealed class HttpCommentService : ICommentService
{
    private readonly ApiClient _api;
    public HttpCommentService(ApiClient api) { _api = api; }

    public Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50)
    {
        var q = $"tasks/{taskId}/comments?limit={limit}";
        // When a cursor is given, it is converted to UTC and written in round-trip "O" format with
        // the invariant culture, so the text does not depend on the local time zone or culture. It
        // is then escaped for the query string; with no cursor, only the limit is sent.
        if (before is { } b)
            q += "&before=" + Uri.EscapeDataString(b.ToUniversalTime().ToString("O", System.Globalization.CultureInfo.InvariantCulture));
        return _api.GetAsync<List<TaskComment>>(q);
    }
    public Task<TaskComment> AddAsync(Guid taskId, string body, bool withAttachments = false,
        Guid? replyToId = null)
        => _api.PostAsync<TaskComment>($"tasks/{taskId}/comments",
            new AddCommentRequest(body, withAttachments, replyToId));
    /// <summary>
    /// The typing notice is a POST with a null body; the task id in the path is all it carries.
    /// </summary>
    public Task TypingAsync(Guid taskId) => _api.PostAsync($"tasks/{taskId}/typing", null);
    public Task<List<TaskComment>> GetPinnedAsync(Guid taskId)
        => _api.GetAsync<List<TaskComment>>($"tasks/{taskId}/comments/pinned");
    public Task<TaskComment> SetPinnedAsync(Guid commentId, bool pinned)
        => _api.PutAsync<TaskComment>($"comments/{commentId}/pin", new PinRequest(pinned));
    public Task EditAsync(Guid commentId, string body)
        => _api.PutAsync($"comments/{commentId}", new CommentRequest(body));
    public Task DeleteAsync(Guid commentId) => _api.DeleteAsync($"comments/{commentId}");
    public Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId)
        => _api.GetAsync<List<CommentRevision>>($"comments/{commentId}/revisions");
    /// <summary>
    /// Sends the emoji to the reactions endpoint and returns the comment as the server sends it
    /// back.
    /// </summary>
    public Task<TaskComment> ToggleReactionAsync(Guid commentId, string emoji)
        => _api.PostAsync<TaskComment>($"comments/{commentId}/reactions",
            new ReactionRequest(emoji));
}
