/*
 * Stand-in for the app's API server: the board dashboard route, served by the stand-in's
 * StatsService. A missing or unreadable day is today.
 */
using System.Globalization;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Stats
{
    public static void MapStats(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("boards/{board}/stats", (string board, string? today, IStatsService stats, IClock clock) =>
            stats.GetAsync(Boards.Scope(board),
                DateOnly.TryParseExact(today, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : clock.Today));
    }
}
