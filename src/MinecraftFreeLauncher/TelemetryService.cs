using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace MinecraftFreeLauncher;

/// <summary>
/// Anonymous diagnostics: only the installation ID, a per-start session ID, the launcher version,
/// the operating-system family and the event MainForm names ever leave the machine, and only while
/// the user's consent has started the service.
/// </summary>
internal sealed class TelemetryService : IDisposable
{
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(5);
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };
    private readonly string _installationId;
    private readonly string _sessionId = Guid.NewGuid().ToString();
    /// <summary>
    /// Set while started. Sends do not use its token, so the session end still goes out when the
    /// launcher's lifetime has been cancelled first.
    /// </summary>
    private CancellationTokenSource? _heartbeat;

    public TelemetryService(LauncherSettings settings)
    {
        _installationId = settings.InstallationId;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        if (_heartbeat is not null) return;
        _heartbeat = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        await TrackAsync("session.started");
        _ = HeartbeatAsync(_heartbeat.Token);
    }

    public async Task StopAsync()
    {
        if (_heartbeat is null) return;
        // Stopped before the last event is sent, so a start while it is on its way starts anew.
        _heartbeat.Cancel();
        _heartbeat = null;
        await SendAsync("session.ended", "info", null, null);
    }

    /// <summary>
    /// Returns at once when the service is not started; a failed send is dropped, never thrown.
    /// </summary>
    public Task TrackAsync(string name, string level = "info", string? message = null, IReadOnlyDictionary<string, object>? metrics = null) =>
        _heartbeat is null ? Task.CompletedTask : SendAsync(name, level, message, metrics);

    private async Task SendAsync(string name, string level, string? message, IReadOnlyDictionary<string, object>? metrics)
    {
        var payload = JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            ["event"] = name,
            ["level"] = level,
            ["message"] = message,
            ["metrics"] = metrics ?? new Dictionary<string, object>(),
            ["installation_id"] = _installationId,
            ["session_id"] = _sessionId,
            ["launcher_version"] = AppIdentity.SemanticVersion,
            ["os_family"] = Environment.OSVersion.Platform == PlatformID.Win32NT ? "Windows" : "Unix",
            ["sent_at"] = DateTimeOffset.UtcNow,
        });
        try
        {
            using var content = new StringContent(payload, Encoding.UTF8, "application/json");
            using var response = await _httpClient.PostAsync(RemoteContentService.Website + "/api/diagnostics", content);
        }
        catch (Exception exception) when (exception is HttpRequestException or OperationCanceledException or ObjectDisposedException)
        {
            // Diagnostics are best effort; the launcher goes on without them.
        }
    }

    public void Dispose()
    {
        _heartbeat?.Cancel();
        _heartbeat = null;
        _httpClient.Dispose();
    }

    private async Task HeartbeatAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                await Task.Delay(HeartbeatInterval, cancellationToken);
                await TrackAsync("session.heartbeat");
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
