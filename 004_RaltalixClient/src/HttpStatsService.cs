/*
 * Fetches a board's stats in one GET. The scope goes into the route through BoardRoute.For, and
 * today is sent as yyyy-MM-dd, so date-relative figures count from the caller's day.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Client;

/// <summary>
/// <see cref="IStatsService"/> over the server — the shape counterpart of SupabaseStatsService.
/// "Today" crosses the wire as a date, taken from the caller.
/// </summary>
public sealed class HttpStatsService : IStatsService
{
    private readonly ApiClient _api;

    public HttpStatsService(ApiClient api) => _api = api;

    public Task<BoardStats> GetAsync(TaskScope scope, DateOnly today)
        => _api.GetAsync<BoardStats>($"boards/{BoardRoute.For(scope)}/stats?today={today:yyyy-MM-dd}");
}
