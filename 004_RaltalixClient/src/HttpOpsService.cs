/*
 * Reads the support sections and screens, and posts support actions, each as a single request on
 * the shared ApiClient with no state of its own. Sections and screens come back as typed records,
 * and an action returns only the server's message text.
 */
using System.Text.Json;
using Raltalix.Core.Api;
using Raltalix.Core.Models;

namespace Raltalix.Client;

/// <summary>
/// Talks to the server's ops section: the support screens and the support actions run from them.
/// </summary>
public sealed class HttpOpsService
{
    private readonly ApiClient _api;

    public HttpOpsService(ApiClient api) => _api = api;

    public async Task<List<OpsSectionInfo>> GetSectionsAsync()
        => (await _api.GetAsync<OpsSectionsResponse>("ops")).Sections;

    // Each path segment is escaped on its own — escaping "companies/x" whole would turn the
    // separator into %2F, which the server's route can't rejoin into the two segments it expects.
    public Task<OpsScreen> GetScreenAsync(string path, IReadOnlyDictionary<string, string>? query = null)
    {
        // For example, a path of companies/a b becomes ops/screens/companies/a%20b: the slash is
        // kept and the space is escaped.
        var route = $"ops/screens/{string.Join('/', path.Split('/').Select(Uri.EscapeDataString))}";
        // A null or empty map adds nothing. Entries whose value is null or empty are dropped, and
        // keys and values are escaped, so a value of x&y is sent as x%26y.
        if (query is { Count: > 0 })
            route += "?" + string.Join('&', query
                .Where(q => !string.IsNullOrEmpty(q.Value))
                .Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value)));
        return _api.GetAsync<OpsScreen>(route);
    }

    /// <summary>Runs a support action and returns the server's message about it.</summary>
    public async Task<string> RunAsync(string path, string action, DateOnly? until, string? note)
        => (await _api.PostAsync<OpsActionResponse>(
            $"ops/actions/{Uri.EscapeDataString(action)}/{string.Join('/', path.Split('/').Select(Uri.EscapeDataString))}",
            new OpsActionRequest(until, note))).Message;
}
