using System.Net;
using System.Net.Sockets;
using System.Text;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinecraftFreeLauncher.Tests;

/// <summary>
/// An HTTP server on 127.0.0.1 for one test: it serves the files put in Files and keeps the body
/// of every POST. It also points the launcher's settings, caches and servers at itself.
/// </summary>
internal sealed class LocalServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public LocalServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Directory = Path.Combine(Path.GetTempPath(), "mfl-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Directory, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Directory, "data"));
        Environment.SetEnvironmentVariable("MINECRAFT_FREE_LAUNCHER_WEBSITE", Url);
        Environment.SetEnvironmentVariable("MINECRAFT_VERSION_MANIFEST", Url + "/manifest.json");
        _ = ServeAsync();
    }

    public string Url { get; }

    /// <summary>
    /// A fresh folder of this test's own, where the settings and caches live too.
    /// </summary>
    public string Directory { get; }

    public Dictionary<string, byte[]> Files { get; } = [];

    public List<string> Posts { get; } = [];

    public void Put(string path, string text) => Files[path] = Encoding.UTF8.GetBytes(text);

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            if (context.Request.HttpMethod == "POST")
            {
                using var reader = new StreamReader(context.Request.InputStream);
                lock (Posts) Posts.Add(reader.ReadToEnd());
            }
            var found = Files.TryGetValue(context.Request.Url.AbsolutePath, out var body);
            context.Response.StatusCode = found || context.Request.HttpMethod == "POST" ? 200 : 404;
            context.Response.OutputStream.Write(body ?? [], 0, body?.Length ?? 0);
            context.Response.Close();
        }
    }
}
