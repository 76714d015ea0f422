/*
 * Stand-in for the app's API server: starts it on http://127.0.0.1:5080 (or where --urls says)
 * and runs until stopped.
 */
using Raltalix.Server;

await using var standIn = StandIn.Start("http://127.0.0.1:5080", args);
await standIn.App.WaitForShutdownAsync();
