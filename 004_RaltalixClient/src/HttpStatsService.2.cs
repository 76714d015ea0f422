using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Models;
using Raltalix.Core.Stats;

namespace Raltalix.Client;

/// <summary>Board statistics against the Raltalix API: the whole overview arrives in one
/// round trip.</summary>
public sealed class HttpStatsService(ApiClient api) : IStatsService
{
    /// <summary>
    /// today is sent as yyyy-MM-dd so date-relative figures use the caller's day.
    /// </summary>
    public Task<BoardStats> GetAsync(TaskScope scope, DateOnly today)
        => api.GetAsync<BoardStats>($"boards/{BoardRoute.For(scope)}/stats?today={today:yyyy-MM-dd}");
}
