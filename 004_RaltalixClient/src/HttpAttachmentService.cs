/*
 * Implements IAttachmentService on the shared ApiClient, plus the whole transfers the app runs.
 * An upload begins on the API, which reserves the attachment and answers with a signed absolute
 * URL; the raw bytes are PUT straight to that URL with no bearer token, and the upload is then
 * completed on the API. A download asks the API for a signed URL and GETs the raw bytes from it.
 * The signed transfers go through the connection's HttpClient, and their failures become the same
 * exceptions as the API's.
 */
using System.Net.Http.Headers;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Client;

public sealed class HttpAttachmentService : IAttachmentService
{
    private readonly ApiClient _api;
    public HttpAttachmentService(ApiClient api) { _api = api; }

    public Task<List<TaskAttachment>> GetAsync(Guid taskId)
        => _api.GetAsync<List<TaskAttachment>>($"tasks/{taskId}/attachments");

    /// <summary>A 402 (over the plan's size or storage) comes back as PlanLimitException.</summary>
    public Task<UploadTicket> BeginUploadAsync(Guid taskId, string fileName, long sizeBytes, Guid? commentId = null)
        => _api.PostAsync<UploadTicket>($"tasks/{taskId}/attachments", new BeginUploadRequest(fileName, sizeBytes, commentId))!;

    public Task<AttachmentLimit> GetMaxSizeAsync(Guid taskId)
        => _api.GetAsync<AttachmentLimit>($"tasks/{taskId}/attachments/limit");

    public Task<TaskAttachment> CompleteUploadAsync(Guid attachmentId)
        => _api.PostAsync<TaskAttachment>($"attachments/{attachmentId}/complete")!;

    public async Task<Uri> GetDownloadUrlAsync(Guid attachmentId)
        => (await _api.GetAsync<DownloadResponse>($"attachments/{attachmentId}/download")).Url;

    public Task DeleteAsync(Guid attachmentId) => _api.DeleteAsync($"attachments/{attachmentId}");

    /// <summary>
    /// Sends a file whole: begin, the bytes to the ticket's URL, complete. The content is read from
    /// its current position; status is told when the bytes are in and the upload is being
    /// confirmed.
    /// </summary>
    public async Task<TaskAttachment> UploadAsync(Guid taskId, string fileName, Stream content, long sizeBytes,
        Action<string>? status, CancellationToken cancellationToken, Guid? commentId = null)
    {
        var ticket = await BeginUploadAsync(taskId, fileName, sizeBytes, commentId);
        using var request = new HttpRequestMessage(HttpMethod.Put, ticket.UploadUrl)
        {
            Content = new StreamContent(content) { Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") } },
        };
        (await SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken)).Dispose();
        status?.Invoke(L.T("Concluindo {0}", fileName));
        return await CompleteUploadAsync(ticket.AttachmentId);
    }

    /// <summary>
    /// The shape the task screen uses, where the size is not known beforehand: a stream that can
    /// seek tells it, any other is read into memory first.
    /// </summary>
    public async Task<TaskAttachment> UploadAsync(Guid taskId, Guid? commentId, string fileName, Stream content,
        Action<string>? status = null, CancellationToken cancellationToken = default)
    {
        if (content.CanSeek)
            return await UploadAsync(taskId, fileName, content, content.Length - content.Position, status, cancellationToken, commentId);
        using var buffer = new MemoryStream();
        await content.CopyToAsync(buffer, cancellationToken);
        buffer.Position = 0;
        return await UploadAsync(taskId, fileName, buffer, buffer.Length, status, cancellationToken, commentId);
    }

    /// <summary>Writes the file's bytes into destination, which stays open and belongs to the caller.</summary>
    public async Task DownloadAsync(Guid attachmentId, Stream destination, CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, await GetDownloadUrlAsync(attachmentId));
        using var response = await SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        await response.Content.CopyToAsync(destination, cancellationToken);
    }

    /// <summary>
    /// One signed transfer. A cancel by the caller stays an OperationCanceledException; a network
    /// failure or timeout becomes ServerUnavailableException, and an error reply the same
    /// exception ApiClient gives for it.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completion, CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        try
        {
            response = await _api.Http.SendAsync(request, completion, cancellationToken);
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !cancellationToken.IsCancellationRequested)
        {
            throw new ServerUnavailableException(ex);
        }
        if (!response.IsSuccessStatusCode)
            using (response)
                throw await ApiClient.ToExceptionAsync(response);
        return response;
    }
}
