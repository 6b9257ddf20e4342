/*
 * Tests that TelemetryService posts events to LocalServer only between StartAsync and StopAsync,
 * and that those posts carry the installation id and version but not the player or machine name.
 * Posts arrive asynchronously, so ReceivedAsync polls the server's recorded bodies.
 */
namespace MinecraftFreeLauncher.Tests;

public sealed class TelemetryServiceTests
{
    private static readonly LauncherSettings Settings = new() { DisplayName = "Steve_42" };

    /// <summary>
    /// Waits up to 50 times 100 ms for at least count posts, then returns a copy of whatever
    /// arrived, even if fewer, so callers can assert an exact count.
    /// </summary>
    private static async Task<List<string>> ReceivedAsync(LocalServer server, int count)
    {
        for (var wait = 0; wait < 50; wait++)
        {
            lock (server.Posts) if (server.Posts.Count >= count) break;
            await Task.Delay(100);
        }
        lock (server.Posts) return server.Posts.ToList();
    }

    [Fact]
    public async Task A_started_service_sends_the_event_with_the_installation_id_and_version_only()
    {
        using var server = new LocalServer();
        using var telemetry = new TelemetryService(Settings);

        await telemetry.StartAsync(CancellationToken.None);
        await telemetry.TrackAsync("versions.loaded", metrics: new Dictionary<string, object> { ["item_count"] = 5 });

        // StartAsync posts once itself, so two posts are awaited and the tracked event must be
        // exactly one of them.
        var tracked = Assert.Single(await ReceivedAsync(server, 2), post => post.Contains("\"versions.loaded\""));
        Assert.Contains("\"item_count\":5", tracked);
        Assert.Contains(Settings.InstallationId, tracked);
        Assert.Contains("\"0.2.0\"", tracked);
        Assert.DoesNotContain("Steve_42", tracked);
        Assert.DoesNotContain(Environment.MachineName, tracked);
    }

    [Fact]
    public async Task Nothing_is_sent_before_start_or_after_stop()
    {
        using var server = new LocalServer();
        using var telemetry = new TelemetryService(Settings);

        await telemetry.TrackAsync("before.start");
        await telemetry.StartAsync(CancellationToken.None);
        await telemetry.StopAsync();
        await telemetry.TrackAsync("after.stop");

        // Waiting for three lets the full delay pass; only the posts from start and stop may
        // arrive.
        var posts = await ReceivedAsync(server, 3);
        Assert.Equal(2, posts.Count);
        Assert.DoesNotContain(posts, post => post.Contains("before.start") || post.Contains("after.stop"));
    }

    [Fact]
    public async Task Without_a_server_tracking_completes_without_throwing()
    {
        // Disposing at once leaves the environment pointing at a closed port, so the posts fail
        // and tracking must still complete.
        new LocalServer().Dispose();
        using var telemetry = new TelemetryService(Settings);

        await telemetry.StartAsync(CancellationToken.None);
        await telemetry.TrackAsync("content.loaded", "info");
    }
}
