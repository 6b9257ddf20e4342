/*
 * Tests how RemoteContentService falls back from live content to its cache to built-in content,
 * and which URLs it trusts. LocalServer sets the website address and the data folder through
 * environment variables, so LoadAsync fetches /api/launcher.json and the hero image from it and
 * stores both under the test's data folder. Later loads with the server gone read that cache, and
 * with the cache deleted return built-in content.
 */
namespace MinecraftFreeLauncher.Tests;

public sealed class RemoteContentServiceTests
{
    [Fact]
    public async Task Live_content_is_cached_then_used_offline_and_without_a_cache_the_built_in_content()
    {
        // Not a using, since the server is disposed partway through to take it offline.
        var server = new LocalServer();
        server.Put("/api/launcher.json", $$"""
            { "revision": 12,
              "content": { "eyebrow": "E", "headline": "Live headline", "summary": "S", "primaryActionLabel": "P", "primaryActionUrl": "{{server.Url}}/",
                "secondaryActionLabel": "C", "secondaryActionUrl": "{{server.Url}}/versions", "heroImageUrl": "{{server.Url}}/hero.png",
                "news": [ { "tag": "T", "publishedAt": "2026-12-01", "title": "N", "summary": "S", "url": "{{server.Url}}/news" } ] },
              "update": { "latestVersion": "0.2.0", "title": "", "notes": "", "required": false, "downloadUrl": "", "sha256": "", "sizeBytes": 0 },
              "multiplayer": { "enabled": true, "notice": "", "servers": [ { "name": "Creative", "address": "creative.blockhub.example" } ] } }
            """);
        server.Put("/hero.png", "hero image bytes");

        var live = await new RemoteContentService().LoadAsync(CancellationToken.None);
        server.Dispose();
        // With the server closed, this load can come only from the cache; the hero file read after
        // it shows the cached image is still at the same path.
        var cached = await new RemoteContentService().LoadAsync(CancellationToken.None);
        Assert.Equal("hero image bytes", File.ReadAllText(live.HeroImagePath!));
        // Deleting the data folder removes the cache, so the next load falls back to built-in
        // content with no hero image.
        Directory.Delete(Path.Combine(server.Directory, "data"), recursive: true);
        var builtIn = await new RemoteContentService().LoadAsync(CancellationToken.None);

        Assert.Equal((RemoteContentSource.Live, 12, "Live headline"), (live.Source, live.Document.Revision, live.Document.Content.Headline));
        Assert.Equal((RemoteContentSource.Cache, 12), (cached.Source, cached.Document.Revision));
        Assert.Equal("creative.blockhub.example", cached.Document.Multiplayer.Servers.Single().Address);
        Assert.Equal(live.HeroImagePath, cached.HeroImagePath);
        Assert.Equal((RemoteContentSource.BuiltIn, null), (builtIn.Source, builtIn.HeroImagePath));
        // The built-in document's update is not offered as newer.
        Assert.False(new UpdaterService().IsUpdateAvailable(builtIn.Document.Update));
    }

    [Theory]
    [InlineData("https://launcher.example/news/1", true)]
    [InlineData("https://news.blockhub.example/a", true)]
    [InlineData("http://launcher.example/news/1", false)]
    [InlineData("https://evil.test/launcher.example", false)]
    [InlineData("https://launcher.example.evil.test/", false)]
    [InlineData("https://notlauncher.example/", false)]
    [InlineData("/news/1", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void Only_https_addresses_on_the_launchers_own_hosts_are_trusted(string? url, bool trusted)
    {
        // Clearing the website setting leaves only the built-in hosts: https is required, and the
        // host must match exactly, not as a suffix, a prefix or a path segment; relative, empty
        // and null are rejected.
        Environment.SetEnvironmentVariable("MINECRAFT_FREE_LAUNCHER_WEBSITE", null);
        Assert.Equal(trusted, RemoteContentService.TrustedUrl(url));
    }

    [Fact]
    public void Addresses_under_the_website_setting_are_trusted_and_its_look_alikes_are_not()
    {
        // With the website set to server.Url, addresses under it are trusted even over http, but a
        // port with an extra digit or the https form is not.
        using var server = new LocalServer();
        Assert.True(RemoteContentService.TrustedUrl(server.Url + "/setup.exe"));
        Assert.False(RemoteContentService.TrustedUrl(server.Url + "0/setup.exe"));
        Assert.False(RemoteContentService.TrustedUrl(server.Url.Replace("http:", "https:") + "/setup.exe"));
    }
}
