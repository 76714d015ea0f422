/*
 * Implements IPeopleService on the shared ApiClient. Tasks and boards have the same routes under
 * their own prefix: people/{userId} to share and unshare with a permission, and invites/{email} for
 * invitations by e-mail. The e-mail is free text, so it is escaped wherever it goes into a route or
 * a query; ids are interpolated directly.
 */
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Enums;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;

namespace Raltalix.Client;

public sealed class HttpPeopleService : IPeopleService
{
    private readonly ApiClient _api;
    public HttpPeopleService(ApiClient api) { _api = api; }

    public Task<List<TaskPerson>> GetTaskPeopleAsync(Guid taskId)
        => _api.GetAsync<List<TaskPerson>>($"tasks/{taskId}/people");
    public Task ShareTaskAsync(Guid taskId, Guid userId, SharePermission permission)
        => _api.PutAsync($"tasks/{taskId}/people/{userId}", new SharePermissionRequest(permission));
    public Task UnshareTaskAsync(Guid taskId, Guid userId) => _api.DeleteAsync($"tasks/{taskId}/people/{userId}");

    public Task<List<TaskPerson>> GetBoardPeopleAsync(Guid boardId)
        => _api.GetAsync<List<TaskPerson>>($"boards/{boardId}/people");
    public Task ShareBoardAsync(Guid boardId, Guid userId, SharePermission permission)
        => _api.PutAsync($"boards/{boardId}/people/{userId}", new SharePermissionRequest(permission));
    public Task UnshareBoardAsync(Guid boardId, Guid userId) => _api.DeleteAsync($"boards/{boardId}/people/{userId}");

    /// <summary>
    /// Nobody with that address answers 404, which comes back as null instead of an error.
    /// </summary>
    public async Task<Person?> FindByEmailAsync(string email)
    {
        var bytes = await _api.GetBytesOrNullAsync($"people/find?email={Uri.EscapeDataString(email)}");
        return bytes is null ? null : JsonSerializer.Deserialize<Person>(bytes, ApiJson.Options);
    }

    public Task<List<Person>> GetColleaguesAsync() => _api.GetAsync<List<Person>>("people/colleagues");

    public async Task<ShareInviteResult> InviteToTaskAsync(Guid taskId, string email, SharePermission permission)
        => (await _api.PostAsync<ShareInviteResponse>($"tasks/{taskId}/invites", new InviteByEmailRequest(email, permission)))!.Result;
    public Task<List<PendingShare>> GetTaskInvitesAsync(Guid taskId)
        => _api.GetAsync<List<PendingShare>>($"tasks/{taskId}/invites");
    public Task CancelTaskInviteAsync(Guid taskId, string email)
        => _api.DeleteAsync($"tasks/{taskId}/invites/{Uri.EscapeDataString(email)}");

    public async Task<ShareInviteResult> InviteToBoardAsync(Guid boardId, string email, SharePermission permission)
        => (await _api.PostAsync<ShareInviteResponse>($"boards/{boardId}/invites", new InviteByEmailRequest(email, permission)))!.Result;
    public Task<List<PendingShare>> GetBoardInvitesAsync(Guid boardId)
        => _api.GetAsync<List<PendingShare>>($"boards/{boardId}/invites");
    public Task CancelBoardInviteAsync(Guid boardId, string email)
        => _api.DeleteAsync($"boards/{boardId}/invites/{Uri.EscapeDataString(email)}");
}
