/*
 * Reads a task's comments a page at a time, adds, edits and deletes comments, and lists a
 * comment's revisions, each through one call on the shared ApiClient.
 */
using System.Globalization;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// Talks to the Raltalix API for comments, a page at a time.
/// </summary>
public sealed class HttpCommentService(ApiClient api) : ICommentService
{
    /// <summary>
    /// limit is always sent, and before is added only when given. It is converted to UTC, written
    /// in the round-trip "O" format with invariant culture, then escaped for the query string.
    /// </summary>
    public Task<List<TaskComment>> GetAsync(Guid taskId, DateTime? before = null, int limit = 50)
        => api.GetAsync<List<TaskComment>>(
            $"tasks/{taskId}/comments?limit={limit}" +
            (before is { } b
                ? "&before=" + Uri.EscapeDataString(
                    b.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture))
                : ""));

    public Task<TaskComment> AddAsync(Guid taskId, string body, bool withAttachments = false)
        => api.PostAsync<TaskComment>($"tasks/{taskId}/comments", new AddCommentRequest(body, withAttachments));

    public Task EditAsync(Guid commentId, string body)
        => api.PutAsync($"comments/{commentId}", new CommentRequest(body));

    public Task DeleteAsync(Guid commentId)
        => api.DeleteAsync($"comments/{commentId}");

    public Task<List<CommentRevision>> GetRevisionsAsync(Guid commentId)
        => api.GetAsync<List<CommentRevision>>($"comments/{commentId}/revisions");
}
