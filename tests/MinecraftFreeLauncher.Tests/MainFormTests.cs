using System.Reflection;

namespace MinecraftFreeLauncher.Tests;

/// <summary>
/// The launcher's window, built as Program builds it, driven on a WinForms UI thread. It needs a
/// display: xvfb-run gives one.
/// </summary>
public sealed class MainFormTests
{
    private static MainForm NewForm()
    {
        var store = new SettingsStore();
        var settings = store.Load();
        settings.AnonymousTelemetry = false;
        return new MainForm(settings, store, new LauncherService(settings.GameDirectory), new RemoteContentService(), new TelemetryService(settings), new UpdaterService(), new ManagedServerService());
    }

    /// <summary>
    /// The launcher document with a hero image at /hero.png and an update to 0.3.0 at /setup.exe.
    /// </summary>
    private static string Document(LocalServer server) => $$"""
        { "revision": 7,
          "content": { "eyebrow": "E", "headline": "H", "summary": "S", "primaryActionLabel": "P", "primaryActionUrl": "{{server.Url}}/",
            "secondaryActionLabel": "C", "secondaryActionUrl": "{{server.Url}}/", "heroImageUrl": "{{server.Url}}/hero.png", "news": [] },
          "update": { "latestVersion": "0.3.0", "title": "T", "notes": "", "required": false, "downloadUrl": "{{server.Url}}/setup.exe", "sha256": "{{new string('a', 64)}}", "sizeBytes": 9 },
          "multiplayer": { "enabled": true, "notice": "", "servers": [] } }
        """;

    private static T Get<T>(MainForm form, string field) => (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;

    private static Task Call(MainForm form, string method, params object[] arguments) => typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, arguments) as Task ?? Task.CompletedTask;

    /// <summary>
    /// One UI thread for all the tests, as Mono's WinForms serves one: its message loop runs for the
    /// whole test run.
    /// </summary>
    private static readonly SynchronizationContext Ui = StartUiThread();

    private static SynchronizationContext StartUiThread()
    {
        using var ready = new ManualResetEventSlim();
        SynchronizationContext? context = null;
        var thread = new Thread(() => { context = new WindowsFormsSynchronizationContext(); SynchronizationContext.SetSynchronizationContext(context); ready.Set(); Application.Run(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return context!;
    }

    /// <summary>
    /// Runs the steps on the UI thread over a new window, waits for them, and rethrows what they threw.
    /// </summary>
    private static void OnUiThread(Func<MainForm, Task> steps)
    {
        var done = new TaskCompletionSource<bool>();
        Ui.Post(async _ =>
        {
            try
            {
                using var form = NewForm();
                // A handle of its own, so that progress posted from other threads reaches it.
                _ = form.Handle;
                await steps(form);
                done.SetResult(true);
            }
            catch (Exception exception) { done.SetException(exception); }
        }, null);
        done.Task.GetAwaiter().GetResult();
    }

    [Fact]
    public void A_hero_image_that_does_not_decode_leaves_the_content_live_and_the_catalog_loaded()
    {
        using var server = LauncherServiceTests.ServeVersions(LauncherServiceTests.Sha1(LauncherServiceTests.Client));
        server.Put("/api/launcher.json", Document(server));
        server.Put("/hero.png", "<html>not an image</html>");

        OnUiThread(async form =>
        {
            await Call(form, "InitializeAsync");
            Assert.Equal(RemoteContentSource.Live, Get<RemoteContentSource>(form, "_remoteSource"));
            Assert.Equal(3, Get<List<LauncherVersion>>(form, "_allVersions").Count);
        });
    }

    [Fact]
    public void While_a_version_installs_the_catalog_takes_no_second_install()
    {
        using var server = LauncherServiceTests.ServeVersions(LauncherServiceTests.Sha1(LauncherServiceTests.Client));

        OnUiThread(async form =>
        {
            await Call(form, "InitializeAsync");
            await Call(form, "ShowPage", "versions");
            var list = Get<ListView>(form, "_versionList");
            _ = list.Handle; list.Items[2].Selected = true;
            var install = Call(form, "InstallSelectedAsync");
            Assert.False(list.Enabled);
            await install;
            Assert.True(list.Enabled);
        });
    }

    [Fact]
    public void A_cancelled_update_download_gives_the_button_back()
    {
        using var server = new LocalServer();
        server.Put("/api/launcher.json", Document(server));

        OnUiThread(async form =>
        {
            await Call(form, "InitializeAsync");
            var button = new Button();
            // The confirmation is answered Yes, then _lifetime is cancelled, as closing the window does.
            using var answer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            answer.Tick += (_, _) =>
            {
                if (Application.OpenForms.Cast<Form>().LastOrDefault() is not { } box || box == form) return;
                answer.Stop(); box.DialogResult = DialogResult.Yes; Get<CancellationTokenSource>(form, "_lifetime").Cancel();
            };
            await Call(form, "InstallLauncherUpdateAsync", button);
            Assert.True(button.Enabled);
        });
    }
}
