/*
 * Forwards task duplication and bulk changes to the server's web API through the injected
 * ApiClient and returns its typed reply; the class keeps no state beyond that client.
 */
using System.Net.Http.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Services;

namespace Raltalix.Client;

public sealed class HttpTaskBulkService : ITaskBulkService
{
    private readonly ApiClient _api;
    public HttpTaskBulkService(ApiClient api) { _api = api; }

    /// <summary>
    /// The source task id goes in the URL path, while the target column travels in the request
    /// body.
    /// </summary>
    public Task<TaskItem> DuplicateAsync(Guid taskId, Guid columnId)
        => _api.PostAsync<TaskItem>($"tasks/{taskId}/duplicate", new DuplicateRequest(columnId));

    public Task<BulkResult> ApplyAsync(BulkTaskRequest request)
        => _api.PostAsync<BulkResult>("tasks/bulk", request);
}
