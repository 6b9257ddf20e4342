/*
 * Builds the launcher's single window: a top bar, a left sidebar of page buttons and a workspace
 * whose page is thrown away and rebuilt on every switch. Long-lived controls such as the version
 * combo and list, the inputs, the progress bar, the status label and the log are created once as
 * fields and re-parented into each new page, so their state survives navigation. Once the form is
 * shown, InitializeAsync settles diagnostics consent, loads remote content, rebuilds the play page
 * and then loads the version catalog. Install, play and update actions run asynchronously on the
 * UI thread, lock controls through SetBusy and report through the status label, progress bar, log
 * and telemetry. One shared settings object holds all preferences and is written through the
 * settings store on consent, play and save.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Net.Http;

namespace MinecraftFreeLauncher;

/// <summary>
/// State shared by all pages: _allVersions feeds both the play combo and the filtered catalog list,
/// _remote and _remoteSource drive the content pages, and _telemetryStarted keeps telemetry start
/// and stop calls paired.
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Colour palette used by every builder. In expression positions Panel means this white colour
    /// field; where a type is expected, as in new Panel, the name still resolves to the WinForms
    /// control type.
    /// </summary>
    private static readonly Color Ink = Color.FromArgb(10, 24, 17), Paper = Color.FromArgb(235, 239, 225), Panel = Color.White, Green = Color.FromArgb(105, 216, 76), Cyan = Color.FromArgb(53, 177, 190), Coral = Color.FromArgb(232, 101, 82), Muted = Color.FromArgb(101, 111, 106);
    /// <summary>
    /// These exact strings are matched in MatchesChannel and saved as the settings' VersionChannel,
    /// so renaming one means changing both places. The first entry is the fallback whenever no
    /// known channel is selected.
    /// </summary>
    private static readonly string[] VersionChannels = ["All versions", "Releases", "Snapshots", "Classic & alpha"];
    /// <summary>
    /// Services are injected by the constructor and never replaced. The settings object is mutated
    /// in place and passed back to the store to persist it.
    /// </summary>
    private readonly LauncherSettings _settings; private readonly SettingsStore _settingsStore; private readonly LauncherService _launcher; private readonly RemoteContentService _remoteContent; private readonly TelemetryService _telemetry; private readonly UpdaterService _updater; private readonly ManagedServerService _managedServers;
    /// <summary>
    /// Controls that must keep their values across page rebuilds are created here once. The numeric
    /// limits (RAM 2048–32768 MB in steps of 512, width 640–7680, height 480–4320) are why stored
    /// settings are clamped before being assigned: NumericUpDown throws when Value falls outside
    /// Minimum..Maximum. The MaxLength of 16 on the display name matches the upper bound in
    /// ValidateDisplayName. _lifetime is cancelled on close and its token is passed to every long
    /// operation. _remote starts as built-in content, so pages can render before the network load
    /// finishes.
    /// </summary>
    private readonly Panel _workspace = new() { Dock = DockStyle.Fill, BackColor = Paper }; private readonly Label _profileLabel = MakeLabel(string.Empty, 10, FontStyle.Bold, Ink); private readonly ComboBox _versionCombo = NewComboBox(440), _channelCombo = NewComboBox(190); private readonly TextBox _versionSearch = new() { Width = 260, PlaceholderText = "Search a version, for example 1.20" }; private readonly ListView _versionList = NewVersionList(); private readonly NumericUpDown _ramInput = new() { Minimum = 2048, Maximum = 32768, Increment = 512, Width = 130 }, _widthInput = new() { Minimum = 640, Maximum = 7680, Increment = 16, Width = 110 }, _heightInput = new() { Minimum = 480, Maximum = 4320, Increment = 16, Width = 110 }; private readonly TextBox _displayName = new() { Width = 280, MaxLength = 16 }, _javaPath = new() { Width = 600, PlaceholderText = "Automatic (recommended)" }, _gameDirectory = new() { Width = 600 }; private readonly CheckBox _fullScreen = new() { Text = "Start in fullscreen", AutoSize = true }, _keepOpen = new() { Text = "Keep launcher open after the game starts", AutoSize = true }, _syncManagedServers = new() { Text = "Sync Blockhub.example servers into Multiplayer", AutoSize = true }, _anonymousTelemetry = new() { Text = "Share anonymous launcher diagnostics", AutoSize = true }; private readonly Button _playButton = MakeButton("Install & play demo", Green, Ink), _installButton = MakeButton("Install selected version", Cyan, Color.White); private readonly ProgressBar _progress = new() { Height = 9, Style = ProgressBarStyle.Continuous }; private readonly Label _status = MakeLabel("Ready", 10, FontStyle.Regular, Muted); private readonly RichTextBox _log = new() { ReadOnly = true, BorderStyle = BorderStyle.None, BackColor = Ink, ForeColor = Color.WhiteSmoke, Font = new Font("Consolas", 9), Dock = DockStyle.Fill }; private readonly CancellationTokenSource _lifetime = new(); private List<LauncherVersion> _allVersions = []; private LauncherRemoteDocument _remote = LauncherRemoteDocument.BuiltIn(); private RemoteContentSource _remoteSource = RemoteContentSource.BuiltIn; private Image? _heroImage; private bool _telemetryStarted;

    /// <summary>
    /// Wires services, events and chrome. Network work is deferred to the Shown event, so the
    /// constructor only builds the layout and shows built-in content.
    /// </summary>
    public MainForm(LauncherSettings settings, SettingsStore settingsStore, LauncherService launcher, RemoteContentService remoteContent, TelemetryService telemetry, UpdaterService updater, ManagedServerService managedServers)
    {
        _settings = settings; _settingsStore = settingsStore; _launcher = launcher; _remoteContent = remoteContent; _telemetry = telemetry; _updater = updater; _managedServers = managedServers; _heroImage = LoadEmbeddedHero();
        Text = $"{AppIdentity.ProductName} | {AppIdentity.Version}"; MinimumSize = new Size(1120, 720); Size = new Size(1320, 840); StartPosition = FormStartPosition.CenterScreen; BackColor = Paper; Font = new Font("Segoe UI", 10f);
        // Cancellation comes first so that in-flight loads, installs and downloads end with
        // OperationCanceledException. Telemetry is stopped only if it was started, and it is
        // disposed either way.
        FormClosing += async (_, _) => { _lifetime.Cancel(); if (_telemetryStarted) await _telemetry.StopAsync(); _heroImage?.Dispose(); _telemetry.Dispose(); };
        // The saved channel is restored only if it is still one of the known names, otherwise "All
        // versions" is used. SelectedItem is set before SelectedIndexChanged is subscribed, so
        // this first assignment does not run a filter over the still-empty list.
        _channelCombo.Items.AddRange(VersionChannels); _channelCombo.SelectedItem = VersionChannels.Contains(_settings.VersionChannel) ? _settings.VersionChannel : VersionChannels[0]; _channelCombo.SelectedIndexChanged += (_, _) => ApplyVersionFilter(); _versionSearch.TextChanged += (_, _) => ApplyVersionFilter(); _versionList.SelectedIndexChanged += (_, _) => _installButton.Enabled = _versionList.SelectedItems.Count > 0; _versionList.DoubleClick += async (_, _) => await InstallSelectedAsync();
        _playButton.Click += async (_, _) => await PlayAsync(); _installButton.Click += async (_, _) => await InstallSelectedAsync();
        // WinForms docks controls from the last added to the first. The top bar therefore claims
        // the full width first, the sidebar then takes the left edge below it, and the workspace
        // fills what remains.
        Controls.Add(_workspace); Controls.Add(BuildSidebar()); Controls.Add(BuildTopbar());
        // Launcher progress events may arrive off the UI thread, which is why both handlers
        // marshal through BeginInvoke. The first play page is built with the play button disabled,
        // because no versions are loaded yet.
        _launcher.FileProgress += UpdateFileProgress; _launcher.ByteProgress += UpdateByteProgress; UpdateProfileLabel(); ShowPage("play");
        // Initialization waits for Shown so the window is visible before the consent dialog and
        // the network calls.
        Shown += async (_, _) => await InitializeAsync();
    }

    /// <summary>
    /// Right-docked controls are laid out from the last added, so the profile label sits at the far
    /// right with the profile button to its left. The logo and title are left-docked in the same
    /// reverse order.
    /// </summary>
    private Control BuildTopbar()
    {
        var bar = new Panel { Dock = DockStyle.Top, Height = 72, BackColor = Panel, Padding = new Padding(22, 10, 20, 10) };
        // When the form has no icon, Icon?.ToBitmap() yields null and the picture box stays empty.
        var logo = new PictureBox { Dock = DockStyle.Left, Width = 48, SizeMode = PictureBoxSizeMode.Zoom, Image = Icon?.ToBitmap(), Padding = new Padding(0, 3, 10, 3) };
        var title = MakeLabel("BLOCKHUB.EXAMPLE  /  LAUNCHER", 15, FontStyle.Bold, Ink); title.Dock = DockStyle.Left; title.Padding = new Padding(0, 9, 0, 0);
        var profile = MakeButton("Community profile", Green, Ink); profile.Dock = DockStyle.Right; profile.Width = 164; profile.Click += (_, _) => ShowPage("settings"); _profileLabel.Dock = DockStyle.Right; _profileLabel.Width = 180; _profileLabel.TextAlign = ContentAlignment.MiddleRight; _profileLabel.Padding = new Padding(0, 0, 14, 0);
        bar.Controls.Add(profile); bar.Controls.Add(_profileLabel); bar.Controls.Add(title); bar.Controls.Add(logo); return bar;
    }

    private Control BuildSidebar()
    {
        var side = new Panel { Dock = DockStyle.Left, Width = 224, BackColor = Ink, Padding = new Padding(14, 18, 14, 14) };
        var logo = MakeLabel("BLOCKHUB\nEXAMPLE", 18, FontStyle.Bold, Green); logo.Dock = DockStyle.Top; logo.Height = 52;
        // Buttons are Dock.Top, and the last control added docks first, so the list is reversed to
        // make PLAY appear directly under the logo and SETTINGS last. The logo is added after the
        // loop for the same reason: being added last puts it at the very top.
        foreach (var (text, page) in new[] { ("▶  PLAY", "play"), ("▦  NEWS", "news"), ("⌁  SERVERS", "servers"), ("◆  VERSIONS", "versions"), ("≡  ACTIVITY", "activity"), ("⚙  SETTINGS", "settings") }.Reverse())
        {
            var button = MakeButton(text, Ink, Color.WhiteSmoke); button.FlatAppearance.BorderColor = Color.FromArgb(57, 66, 64);
            // The foreach variable is fresh on each iteration, so each click handler captures its
            // own page key.
            button.Dock = DockStyle.Top; button.Height = 46; button.TextAlign = ContentAlignment.MiddleLeft; button.Padding = new Padding(12, 0, 0, 0); button.Click += (_, _) => ShowPage(page); side.Controls.Add(button);
        }
        side.Controls.Add(logo);
        // Bottom-docked controls also stack in reverse: the note is added after the site button,
        // so it docks first at the very bottom and the button sits above it.
        var site = MakeButton("VISIT BLOCKHUB.EXAMPLE  ↗", Ink, Cyan); site.Dock = DockStyle.Bottom; site.Height = 38;
        site.Click += (_, _) => Process.Start(new ProcessStartInfo("https://blockhub.example") { UseShellExecute = true });
        side.Controls.Add(site);
        var note = MakeLabel("INDEPENDENT COMMUNITY PROJECT\nMinecraft license required", 8, FontStyle.Bold, Color.FromArgb(165, 184, 169));
        note.Dock = DockStyle.Bottom; note.Height = 54; side.Controls.Add(note); return side;
    }

    /// <summary>
    /// Controls.Clear removes the old page without disposing it. The field controls it held
    /// therefore stay alive and are re-added by the page builder that runs next.
    /// </summary>
    private void ShowPage(string page)
    {
        _workspace.Controls.Clear();
        // Any unrecognised key, including "play", builds the play page.
        _workspace.Controls.Add(page switch { "versions" => BuildVersionsPage(), "news" => BuildNewsPage(), "servers" => BuildServersPage(), "activity" => BuildActivityPage(), "settings" => BuildSettingsPage(), _ => BuildPlayPage() });
    }

    /// <summary>
    /// The hero area uses absolute Locations rather than docking. The version and launch sections
    /// then flow top-down in the page's FlowLayoutPanel.
    /// </summary>
    private Control BuildPlayPage()
    {
        var page = NewPage();
        var hero = new MinecraftHeroPanel { Width = 960, Height = 305, Margin = new Padding(0, 0, 0, 16), HeroImage = _heroImage, Padding = new Padding(30, 25, 30, 22) };
        var eyebrow = MakeLabel(_remote.Content.Eyebrow, 9, FontStyle.Bold, Green); eyebrow.Location = new Point(32, 27);
        var headline = MakeLabel(_remote.Content.Headline, 29, FontStyle.Bold, Color.White); headline.Location = new Point(30, 58); headline.MaximumSize = new Size(630, 76);
        var lead = MakeLabel(_remote.Content.Summary, 11, FontStyle.Regular, Color.FromArgb(220, 236, 224)); lead.Location = new Point(33, 120); lead.MaximumSize = new Size(600, 62);
        // The state dot is green only for live content. Cached and built-in content show amber,
        // and the text comes from RemoteStateLabel.
        var remoteState = MakeLabel("●  " + RemoteStateLabel(), 8, FontStyle.Bold, _remoteSource == RemoteContentSource.Live ? Green : Color.FromArgb(239, 188, 88)); remoteState.Location = new Point(33, 188);
        var playActions = new FlowLayoutPanel { Location = new Point(30, 220), Width = 700, Height = 52, BackColor = Color.Transparent, WrapContents = false };
        // Clicks go through OpenWebsite, which silently ignores any URL that
        // RemoteContentService.TrustedUrl rejects.
        var site = MakeButton(_remote.Content.PrimaryActionLabel + "  ↗", Green, Ink); site.Width = 220; site.Height = 44; site.Click += (_, _) => OpenWebsite(_remote.Content.PrimaryActionUrl);
        var catalog = MakeButton(_remote.Content.SecondaryActionLabel, Color.FromArgb(29, 54, 42), Color.White); catalog.Width = 200; catalog.Height = 44; catalog.FlatAppearance.BorderColor = Color.FromArgb(128, 160, 137); catalog.Click += (_, _) => OpenWebsite(_remote.Content.SecondaryActionUrl);
        playActions.Controls.Add(site); playActions.Controls.Add(catalog);
        hero.Controls.Add(eyebrow); hero.Controls.Add(headline); hero.Controls.Add(lead); hero.Controls.Add(remoteState); hero.Controls.Add(playActions); page.Controls.Add(hero);

        // The update card is inserted between the hero and the version section only when the
        // updater reports a newer version in the remote manifest.
        if (_updater.IsUpdateAvailable(_remote.Update)) page.Controls.Add(BuildUpdateSection());

        // The shared _versionCombo is moved into this new section; its items and selection come
        // from LoadVersionsAsync.
        var versionPanel = Section("CHOOSE YOUR OFFICIAL JAVA VERSION", 154); _versionCombo.Dock = DockStyle.Top; _versionCombo.Height = 38;
        var versionHint = MakeLabel("Releases, snapshots, beta and alpha builds. Java is resolved automatically for the selected version.", 9, FontStyle.Regular, Muted); versionHint.Dock = DockStyle.Top; versionHint.Height = 33;
        versionPanel.Controls.Add(versionHint); versionPanel.Controls.Add(_versionCombo);

        // Re-reading settings here means a RAM change made on this page but never used to play is
        // discarded on the next rebuild. PlayAsync is the step that saves it.
        var launchPanel = Section("READY TO BUILD YOUR WORLD", 174); _ramInput.Value = Math.Clamp(_settings.MaximumRamMb, (int)_ramInput.Minimum, (int)_ramInput.Maximum);
        var ramRow = Row(44); ramRow.Controls.Add(MakeLabel("Memory (MB)", 10, FontStyle.Bold, Ink)); ramRow.Controls.Add(_ramInput); ramRow.Controls.Add(MakeLabel("4 GB is a good starting point. Full Minecraft requires a valid license.", 9, FontStyle.Regular, Muted));
        // The button text is reset on every build, and the button stays disabled until the catalog
        // holds at least one version.
        _playButton.Dock = DockStyle.Top; _playButton.Height = 48; _playButton.Text = "INSTALL & PLAY OFFICIAL DEMO  ▶"; _playButton.Enabled = _allVersions.Count > 0;
        // Added in reverse for top docking: the RAM row appears first, then the play button and
        // the status line, with the progress bar below them.
        _status.Dock = DockStyle.Top; _status.Height = 34; _progress.Dock = DockStyle.Top; launchPanel.Controls.Add(_progress); launchPanel.Controls.Add(_status); launchPanel.Controls.Add(_playButton); launchPanel.Controls.Add(ramRow);
        page.Controls.Add(versionPanel); page.Controls.Add(launchPanel); return page;
    }

    private Control BuildNewsPage()
    {
        var page = NewPage(); page.Controls.Add(Heading("News from Blockhub.example", "Remote stories are cached after a successful connection and remain available while you are offline."));
        // An empty news list shows a single titled placeholder section, and no cards are built.
        if (_remote.Content.News.Count == 0) { page.Controls.Add(Section("NO NEWS PUBLISHED YET", 110)); return page; }
        foreach (var item in _remote.Content.News)
        {
            // The card header combines the tag and the PublishedAt value exactly as the remote
            // document supplies them, with no date formatting.
            var card = Section(item.Tag + "  •  " + item.PublishedAt, 176);
            var title = MakeLabel(item.Title, 16, FontStyle.Bold, Ink); title.Dock = DockStyle.Top; title.Height = 36;
            var summary = MakeLabel(item.Summary, 9, FontStyle.Regular, Muted); summary.Dock = DockStyle.Top; summary.MaximumSize = new Size(850, 46); summary.Height = 46;
            // Each button captures its own news item, so it opens that story's URL through the
            // same TrustedUrl check.
            var open = MakeButton("READ ON BLOCKHUB.EXAMPLE  ↗", Green, Ink); open.Dock = DockStyle.Bottom; open.Height = 38; open.Width = 250; open.Click += (_, _) => OpenWebsite(item.Url);
            card.Controls.Add(open); card.Controls.Add(summary); card.Controls.Add(title); page.Controls.Add(card);
        }
        return page;
    }

    private Control BuildServersPage()
    {
        var page = NewPage(); page.Controls.Add(Heading("Blockhub.example servers", _remote.Multiplayer.Notice));
        // Servers are listed only when multiplayer is enabled and at least one server is
        // published. Otherwise one placeholder section is shown under the remote notice.
        if (!_remote.Multiplayer.Enabled || _remote.Multiplayer.Servers.Count == 0) { page.Controls.Add(Section("NO MANAGED SERVERS PUBLISHED", 110)); return page; }
        foreach (var server in _remote.Multiplayer.Servers)
        {
            var card = Section("MANAGED MULTIPLAYER SERVER", 142);
            var name = MakeLabel(server.Name, 16, FontStyle.Bold, Ink); name.Dock = DockStyle.Top; name.Height = 34;
            var address = MakeLabel(server.Address, 11, FontStyle.Bold, Color.FromArgb(38, 113, 55)); address.Dock = DockStyle.Top; address.Height = 30;
            // The copy confirmation goes to the shared status label, which is visible only while
            // the play page is shown.
            var copy = MakeButton("COPY SERVER ADDRESS", Green, Ink); copy.Dock = DockStyle.Bottom; copy.Height = 36; copy.Click += (_, _) => { Clipboard.SetText(server.Address); _status.Text = "Copied " + server.Address; };
            card.Controls.Add(copy); card.Controls.Add(address); card.Controls.Add(name); page.Controls.Add(card);
        }
        return page;
    }

    private Control BuildUpdateSection()
    {
        // Whether the update is required changes only the section title. The download flow is
        // identical in both cases.
        var section = Section(_remote.Update.Required ? "REQUIRED LAUNCHER UPDATE" : "LAUNCHER UPDATE AVAILABLE", 162);
        section.BackColor = Color.FromArgb(255, 244, 202);
        var title = MakeLabel($"{_remote.Update.Title}  •  {_remote.Update.LatestVersion}", 13, FontStyle.Bold, Ink); title.Dock = DockStyle.Top; title.Height = 31;
        var notes = MakeLabel(_remote.Update.Notes, 9, FontStyle.Regular, Muted); notes.Dock = DockStyle.Top; notes.Height = 35;
        var action = MakeButton("DOWNLOAD VERIFIED UPDATE", Coral, Color.White); action.Dock = DockStyle.Bottom; action.Height = 41;
        // The button itself is passed along so the download can disable it while running and
        // re-enable it after a failure or cancellation.
        action.Click += async (_, _) => await InstallLauncherUpdateAsync(action);
        section.Controls.Add(action); section.Controls.Add(notes); section.Controls.Add(title); return section;
    }

    /// <summary>
    /// The search box, channel combo and list are shared fields, so the query, the filter and the
    /// current rows carry over between visits.
    /// </summary>
    private Control BuildVersionsPage()
    {
        var page = NewPage(); page.Controls.Add(Heading("Every official version", "Search the Mojang version catalog, inspect its channel and install it before you play."));
        var search = Section("Find a version", 126); var searchRow = Row(44); searchRow.Controls.Add(_channelCombo); searchRow.Controls.Add(_versionSearch); search.Controls.Add(searchRow);
        // The install button's enabled state is recomputed from the current selection each time
        // the page is built.
        var catalog = Section("Version catalog", 390); _versionList.Dock = DockStyle.Fill; _installButton.Dock = DockStyle.Bottom; _installButton.Height = 44; _installButton.Enabled = _versionList.SelectedItems.Count > 0; catalog.Controls.Add(_versionList); catalog.Controls.Add(_installButton);
        page.Controls.Add(search); page.Controls.Add(catalog); return page;
    }

    private Control BuildActivityPage()
    {
        // _log is a single shared RichTextBox, so earlier entries stay visible across page
        // rebuilds.
        var page = NewPage(); page.Controls.Add(Heading("Activity", "Downloads and game output stay on this computer. No passwords or account tokens are collected."));
        var logs = Section("Launcher log", 490); logs.Controls.Add(_log); page.Controls.Add(logs); return page;
    }

    /// <summary>
    /// Every field is reloaded from the settings object on each build, so edits are kept only if
    /// "Save settings" is clicked before leaving the page.
    /// </summary>
    private Control BuildSettingsPage()
    {
        var page = NewPage(); page.Controls.Add(Heading("Launcher settings", "A simple profile on top, advanced controls below. Changes are saved only on this computer."));
        _displayName.Text = _settings.DisplayName;
        var profilePanel = Section("Community player", 120); var profileRow = Row(44); profileRow.Controls.Add(MakeLabel("Display name", 10, FontStyle.Regular, Ink)); profileRow.Controls.Add(_displayName); profileRow.Controls.Add(MakeLabel("3-16 letters, numbers or underscore", 9, FontStyle.Regular, Muted)); profilePanel.Controls.Add(profileRow);
        var javaPanel = Section("Java and performance", 168); _javaPath.Text = _settings.CustomJavaPath; _ramInput.Value = Math.Clamp(_settings.MaximumRamMb, (int)_ramInput.Minimum, (int)_ramInput.Maximum);
        var javaRow = Row(42); javaRow.Controls.Add(MakeLabel("Java", 10, FontStyle.Regular, Ink)); javaRow.Controls.Add(_javaPath); var browse = MakeButton("Browse", Cyan, Color.White); browse.Width = 90; browse.Click += (_, _) => ChooseJava(); javaRow.Controls.Add(browse);
        var ramRow = Row(42); ramRow.Controls.Add(MakeLabel("Memory (MB)", 10, FontStyle.Regular, Ink)); ramRow.Controls.Add(_ramInput); javaPanel.Controls.Add(ramRow); javaPanel.Controls.Add(javaRow);
        var windowPanel = Section("Game window", 158); _widthInput.Value = Math.Clamp(_settings.ScreenWidth, (int)_widthInput.Minimum, (int)_widthInput.Maximum); _heightInput.Value = Math.Clamp(_settings.ScreenHeight, (int)_heightInput.Minimum, (int)_heightInput.Maximum); _fullScreen.Checked = _settings.FullScreen;
        var sizeRow = Row(42); sizeRow.Controls.Add(MakeLabel("Width", 10, FontStyle.Regular, Ink)); sizeRow.Controls.Add(_widthInput); sizeRow.Controls.Add(MakeLabel("Height", 10, FontStyle.Regular, Ink)); sizeRow.Controls.Add(_heightInput); var fullRow = Row(38); fullRow.Controls.Add(_fullScreen); windowPanel.Controls.Add(fullRow); windowPanel.Controls.Add(sizeRow);
        var filePanel = Section("Files and launcher", 210); _gameDirectory.Text = _settings.GameDirectory; _keepOpen.Checked = _settings.KeepLauncherOpen;
        var gameRow = Row(42); gameRow.Controls.Add(_gameDirectory); var chooseGame = MakeButton("Choose folder", Cyan, Color.White); chooseGame.Width = 122; chooseGame.Click += (_, _) => ChooseGameDirectory(); gameRow.Controls.Add(chooseGame);
        var keepRow = Row(38); keepRow.Controls.Add(_keepOpen);
        var actions = Row(45); var open = MakeButton("Open game folder", Panel, Ink); open.Width = 150; open.FlatAppearance.BorderColor = Color.FromArgb(190, 199, 193); open.Click += (_, _) => OpenFolder(_gameDirectory.Text); var save = MakeButton("Save settings", Green, Ink); save.Width = 160; save.Click += (_, _) => SaveSettings(); actions.Controls.Add(save); actions.Controls.Add(open);
        filePanel.Controls.Add(actions); filePanel.Controls.Add(keepRow); filePanel.Controls.Add(gameRow);
        var preferencesPanel = Section("Privacy and community", 150);
        // AnonymousTelemetry is a nullable bool; both null (never asked) and false show the box
        // unchecked.
        _syncManagedServers.Checked = _settings.SyncManagedServers; _anonymousTelemetry.Checked = _settings.AnonymousTelemetry == true;
        var serverRow = Row(38); serverRow.Controls.Add(_syncManagedServers);
        var sharingRow = Row(38); sharingRow.Controls.Add(_anonymousTelemetry);
        var privacyHint = MakeLabel("Diagnostics use a random ID, launcher version and Windows family. No player name, paths, IP storage or Minecraft output.", 8, FontStyle.Regular, Muted); privacyHint.Dock = DockStyle.Bottom; privacyHint.MaximumSize = new Size(830, 35);
        preferencesPanel.Controls.Add(privacyHint); preferencesPanel.Controls.Add(sharingRow); preferencesPanel.Controls.Add(serverRow);
        page.Controls.Add(profilePanel); page.Controls.Add(javaPanel); page.Controls.Add(windowPanel); page.Controls.Add(filePanel); page.Controls.Add(preferencesPanel);
        return page;
    }

    /// <summary>
    /// Order matters. Consent is settled first so telemetry can record the content load, remote
    /// content is applied before the play page is rebuilt, and the catalog loads last.
    /// </summary>
    private async Task InitializeAsync()
    {
        // The prompt appears only while the answer is still null. Its default button is No, and
        // the answer is saved at once so the question is not asked again.
        if (_settings.AnonymousTelemetry is null)
        {
            var enable = MessageBox.Show("Help improve Blockhub.example Launcher by sharing anonymous diagnostics?\n\nShared: random installation ID, launcher version, Windows 10/11, session heartbeat and technical operation/error codes.\n\nNever shared: player name, computer name, folders, worlds, Minecraft output, passwords or account data. You can change this later in Settings.", "Anonymous launcher diagnostics", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
            _settings.AnonymousTelemetry = enable; _settingsStore.Save(_settings);
        }
        if (_settings.AnonymousTelemetry == true) await StartTelemetryAsync();
        // Busy mode is not cleared here. It stays on through the content load and is switched off
        // by the finally block in LoadVersionsAsync.
        SetBusy(true, "Connecting to Blockhub.example...");
        var remoteResult = await _remoteContent.LoadAsync(_lifetime.Token);
        // The document and its source label are replaced together, because RemoteStateLabel and
        // the page builders read both.
        _remote = remoteResult.Document; _remoteSource = remoteResult.Source;
        if (remoteResult.HeroImagePath is not null)
        {
            // The old image is not disposed here: the page built before still paints it until the
            // page is rebuilt, and under Mono even after, so it is left to the collector.
            // Image.FromFile keeps the file locked until it is disposed. Copying into a new Bitmap
            // and disposing the original releases the cached file. A cached file that GDI+ cannot
            // read (OutOfMemoryException, or ArgumentException when cut short) keeps the current image.
            try { using var original = Image.FromFile(remoteResult.HeroImagePath); _heroImage = new Bitmap(original); }
            catch (Exception exception) when (exception is OutOfMemoryException or ArgumentException) { }
        }
        // The revision number is logged so the log shows which content version was applied.
        AppendLog($"Remote launcher content: {RemoteStateLabel()}, revision {_remote.Revision}.");
        // The enum name is lower-cased and then "builtin" is rewritten. For example, BuiltIn
        // becomes "builtin" and then "built_in", Live becomes "live", and Cache becomes "cache".
        await _telemetry.TrackAsync("content.loaded", "info", metrics: new Dictionary<string, object> { ["source"] = _remoteSource.ToString().ToLowerInvariant().Replace("builtin", "built_in") });
        // The play page is rebuilt so the new text, update card and hero image take effect, and
        // only then is the catalog fetched.
        ShowPage("play"); await LoadVersionsAsync();
    }

    private async Task StartTelemetryAsync()
    {
        // The flag is set before the await, so a second call made while the first start is still
        // pending returns instead of starting twice.
        if (_telemetryStarted) return;
        _telemetryStarted = true;
        await _telemetry.StartAsync(_lifetime.Token);
    }

    /// <summary>
    /// The full catalog is always requested and filtered locally. Channel and search changes
    /// therefore never hit the network.
    /// </summary>
    private async Task LoadVersionsAsync()
    {
        SetBusy(true, "Loading the official version catalog...");
        try
        {
            var versions = await _launcher.GetVersionsAsync("All versions");
            _allVersions = versions.ToList();
            // The list is filtered first, then the combo is bound. The combo always holds every
            // version, whatever the channel filter says.
            ApplyVersionFilter();
            _versionCombo.DataSource = _allVersions; _versionCombo.DisplayMember = nameof(LauncherVersion.Label);
            // The saved version is matched by name; if it is no longer in the catalog, the first
            // entry is selected.
            var savedIndex = _allVersions.FindIndex(version => version.Name == _settings.SelectedVersion);
            _versionCombo.SelectedIndex = savedIndex >= 0 ? savedIndex : 0;
            // The play button is enabled here directly, but the finally block's SetBusy(false)
            // recomputes it with the same rule.
            _status.Text = $"{_allVersions.Count} official versions available"; _playButton.Enabled = _allVersions.Count > 0;
            await _telemetry.TrackAsync("versions.loaded", metrics: new Dictionary<string, object> { ["item_count"] = _allVersions.Count });
        }
        catch (Exception exception) { _status.Text = "Version service unavailable"; AppendLog("Version load failed: " + exception.Message); await _telemetry.TrackAsync("versions.load_failed", "error", "Official version catalog could not be loaded."); }
        finally { SetBusy(false); }
    }

    /// <summary>
    /// For example, with channel "Releases" and query "1.20", only versions whose Type is exactly
    /// "Release" and whose name contains "1.20", ignoring case, are kept.
    /// </summary>
    private void ApplyVersionFilter()
    {
        // A null selection is treated as "All versions".
        var channel = _channelCombo.SelectedItem as string ?? VersionChannels[0];
        var query = _versionSearch.Text.Trim();
        var visible = _allVersions.Where(version => MatchesChannel(version.Type, channel) && (query.Length == 0 || version.Name.Contains(query, StringComparison.OrdinalIgnoreCase)));
        // BeginUpdate and EndUpdate suspend repainting while the rows are replaced, so the list
        // redraws once.
        _versionList.BeginUpdate(); _versionList.Items.Clear();
        foreach (var version in visible)
        {
            // The version object rides in Tag; InstallSelectedAsync reads it back from there
            // instead of parsing the row text.
            var row = new ListViewItem(version.Name) { Tag = version };
            // Sub-items follow the column order set in NewVersionList: type, release date as
            // yyyy-MM-dd, and install status.
            row.SubItems.Add(version.Type); row.SubItems.Add(version.ReleaseTime.ToString("yyyy-MM-dd")); row.SubItems.Add(version.IsInstalled ? "Installed" : "Available");
            _versionList.Items.Add(row);
        }
        _versionList.EndUpdate();
        // The channel is only written into the settings object here; it reaches disk on the next
        // store save.
        _settings.VersionChannel = channel;
    }

    private async Task InstallSelectedAsync()
    {
        // Nothing happens without a selected row whose Tag holds a version.
        if (_versionList.SelectedItems.Count == 0 || _versionList.SelectedItems[0].Tag is not LauncherVersion version) return;
        SetBusy(true, "Installing " + version.Name + "..."); _progress.Value = 0;
        // After a successful install the catalog is reloaded so the row's status changes to
        // Installed. That reload toggles busy mode on and off itself before this method's finally
        // runs.
        try { await _telemetry.TrackAsync("game.install_started", metrics: new Dictionary<string, object> { ["game_version"] = version.Name }); await _launcher.InstallAsync(version.Name, AppendLog, _lifetime.Token); _status.Text = "Minecraft " + version.Name + " is installed"; await _telemetry.TrackAsync("game.install_completed", metrics: new Dictionary<string, object> { ["game_version"] = version.Name }); await LoadVersionsAsync(); }
        catch (OperationCanceledException) { _status.Text = "Installation cancelled"; }
        catch (Exception exception) { await _telemetry.TrackAsync("game.install_failed", "error", "Minecraft installation failed.", new Dictionary<string, object> { ["game_version"] = version.Name }); ShowError("Installation failed", exception); }
        finally { SetBusy(false); }
    }

    /// <summary>
    /// Launching uses the settings object, not the settings form fields. Only the version and RAM
    /// chosen on the play page are copied in first.
    /// </summary>
    private async Task PlayAsync()
    {
        if (_versionCombo.SelectedItem is not LauncherVersion version) return;
        // The stored display name is validated. When it fails, the user is sent to the settings
        // page, where it can be fixed and saved.
        if (!ValidateDisplayName(_settings.DisplayName)) { ShowPage("settings"); MessageBox.Show("Choose a community display name with 3-16 letters, numbers or underscore.", "Profile needed", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
        // Version and RAM are persisted before launching, so a failed launch still remembers them.
        _settings.SelectedVersion = version.Name; _settings.MaximumRamMb = (int)_ramInput.Value; _settingsStore.Save(_settings);
        SetBusy(true, "Installing " + version.Name + "..."); _progress.Value = 0;
        try
        {
            // Only IO, invalid-data and access errors from the sync are logged and skipped so the
            // launch continues. Any other exception falls through to the outer catch and is
            // reported as a launch failure.
            if (_settings.SyncManagedServers)
            {
                try
                {
                    // The addresses from the previous sync are passed in, and the returned set
                    // replaces them in settings for the next run.
                    var syncResult = await _managedServers.SyncAsync(_settings.GameDirectory, _remote.Multiplayer, _settings.LastManagedServerAddresses, _lifetime.Token);
                    _settings.LastManagedServerAddresses = syncResult.ManagedAddresses.ToList(); _settingsStore.Save(_settings);
                    AppendLog($"Managed Multiplayer servers synchronized: {syncResult.Added} active, {syncResult.Removed} replaced or removed.");
                    await _telemetry.TrackAsync("multiplayer.servers_synced", metrics: new Dictionary<string, object> { ["item_count"] = syncResult.Added });
                }
                catch (Exception exception) when (exception is IOException or InvalidDataException or UnauthorizedAccessException) { AppendLog("Managed server sync skipped safely: " + exception.Message); await _telemetry.TrackAsync("multiplayer.sync_failed", "warning", "Managed server synchronization was skipped."); }
            }
            await _telemetry.TrackAsync("game.launch_started", metrics: new Dictionary<string, object> { ["game_version"] = version.Name });
            // Width, height, fullscreen and the Java path come from saved settings; an empty Java
            // path is passed as is.
            await _launcher.InstallAndLaunchDemoAsync(version.Name, _settings.DisplayName, _settings.MaximumRamMb, _settings.CustomJavaPath, _settings.ScreenWidth, _settings.ScreenHeight, _settings.FullScreen, AppendLog, _lifetime.Token);
            _status.Text = "Minecraft " + version.Name + " demo is running";
            await _telemetry.TrackAsync("game.launch_completed", metrics: new Dictionary<string, object> { ["game_version"] = version.Name });
            // The window is minimized, not closed, when the user chose not to keep the launcher
            // open.
            if (!_settings.KeepLauncherOpen) WindowState = FormWindowState.Minimized;
        }
        catch (OperationCanceledException) { _status.Text = "Launch cancelled"; }
        catch (Exception exception) { await _telemetry.TrackAsync("game.launch_failed", "error", "Minecraft launch failed.", new Dictionary<string, object> { ["game_version"] = version.Name }); ShowError("Launch failed", exception); }
        finally { SetBusy(false); }
    }

    /// <summary>
    /// Checks run in order: display name, then game directory, then Java path. Nothing is written
    /// unless all three pass.
    /// </summary>
    private void SaveSettings()
    {
        var displayName = _displayName.Text.Trim();
        if (!ValidateDisplayName(displayName)) { MessageBox.Show("Display name must contain 3-16 letters, numbers or underscore.", "Check display name", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
        // An empty game directory aborts the save with no message.
        if (string.IsNullOrWhiteSpace(_gameDirectory.Text)) return;
        if (!string.IsNullOrWhiteSpace(_javaPath.Text) && !File.Exists(_javaPath.Text.Trim())) { MessageBox.Show("The selected Java executable does not exist. Leave the field empty for automatic Java.", "Check Java", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
        // The previous telemetry choice is captured before it is overwritten, so the lines below
        // can detect an off-to-on or on-to-off change.
        _settings.DisplayName = displayName; _settings.GameDirectory = _gameDirectory.Text.Trim(); _settings.MaximumRamMb = (int)_ramInput.Value; _settings.CustomJavaPath = _javaPath.Text.Trim(); _settings.ScreenWidth = (int)_widthInput.Value; _settings.ScreenHeight = (int)_heightInput.Value; _settings.FullScreen = _fullScreen.Checked; _settings.KeepLauncherOpen = _keepOpen.Checked; _settings.SyncManagedServers = _syncManagedServers.Checked; var oldTelemetry = _settings.AnonymousTelemetry == true; _settings.AnonymousTelemetry = _anonymousTelemetry.Checked;
        // The launcher is told about the directory right after saving, so later installs and
        // launches use the new folder.
        _settingsStore.Save(_settings); _launcher.ChangeGameDirectory(_settings.GameDirectory); UpdateProfileLabel(); _status.Text = "Settings saved"; AppendLog("Launcher settings saved locally.");
        // Start and stop are fire-and-forget, so the save returns immediately. StartTelemetryAsync
        // ignores repeated starts.
        if (!oldTelemetry && _settings.AnonymousTelemetry == true) _ = StartTelemetryAsync();
        if (oldTelemetry && _settings.AnonymousTelemetry == false && _telemetryStarted) { _ = _telemetry.StopAsync(); _telemetryStarted = false; }
    }

    /// <summary>
    /// The dialog opens at the saved directory, not at the unsaved text in the field.
    /// </summary>
    private void ChooseGameDirectory() { using var dialog = new FolderBrowserDialog { InitialDirectory = _settings.GameDirectory, ShowNewFolderButton = true }; if (dialog.ShowDialog(this) == DialogResult.OK) _gameDirectory.Text = dialog.SelectedPath; }
    private void ChooseJava() { using var dialog = new OpenFileDialog { Filter = "Java executable|javaw.exe;java.exe|All files|*.*", Title = "Choose Java" }; if (dialog.ShowDialog(this) == DialogResult.OK) _javaPath.Text = dialog.FileName; }
    private void UpdateProfileLabel() => _profileLabel.Text = _settings.DisplayName;
    /// <summary>
    /// Maximum is at least 1, so a total of 0 is valid. For example, progressed 7 with total 0
    /// gives Maximum 1 and Value 1.
    /// </summary>
    private void UpdateFileProgress(int progressed, int total, string name) { if (IsDisposed) return; BeginInvoke(() => { _progress.Maximum = Math.Max(1, total); _progress.Value = Math.Clamp(progressed, 0, _progress.Maximum); _status.Text = string.IsNullOrWhiteSpace(name) ? "Installing files..." : "Installing " + name; }); }
    /// <summary>
    /// Unknown or zero totals are ignored. Bytes are divided by 1048576, so 5242880 of 10485760
    /// shows "Downloaded 5.0 of 10.0 MB".
    /// </summary>
    private void UpdateByteProgress(long progressed, long total) { if (total <= 0 || IsDisposed) return; BeginInvoke(() => _status.Text = $"Downloaded {progressed / 1048576.0:0.0} of {total / 1048576.0:0.0} MB"); }
    /// <summary>
    /// Play and install re-enable only when their preconditions hold: a loaded catalog for play and
    /// a selected row for install. A null text leaves the status unchanged.
    /// </summary>
    private void SetBusy(bool busy, string? text = null) { _playButton.Enabled = !busy && _allVersions.Count > 0; _installButton.Enabled = !busy && _versionList.SelectedItems.Count > 0; _versionCombo.Enabled = !busy; _versionList.Enabled = !busy; _channelCombo.Enabled = !busy; _versionSearch.Enabled = !busy; if (text is not null) _status.Text = text; UseWaitCursor = busy; }
    private void ShowError(string title, Exception exception) { _status.Text = title; AppendLog(title + ": " + exception.Message); MessageBox.Show(exception.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error); }
    private async Task InstallLauncherUpdateAsync(Button button)
    {
        // The download starts only after an explicit Yes; any other answer leaves everything
        // untouched.
        if (MessageBox.Show($"Download Blockhub.example Launcher {_remote.Update.LatestVersion}?\n\nThe installer will be accepted only if its size and SHA-256 match the signed website manifest.", _remote.Update.Title, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) != DialogResult.Yes) return;
        button.Enabled = false; _progress.Value = 0;
        try
        {
            await _telemetry.TrackAsync("update.download_started", metrics: new Dictionary<string, object> { ["update_version"] = _remote.Update.LatestVersion });
            // Progress<T> captures the UI context when created here, so its callback updates
            // controls on the UI thread.
            var progress = new Progress<int>(value => { _progress.Maximum = 100; _progress.Value = Math.Clamp(value, 0, 100); _status.Text = $"Downloading verified launcher update... {value}%"; });
            var installer = await _updater.DownloadAsync(_remote.Update, progress, _lifetime.Token);
            await _telemetry.TrackAsync("update.verified", metrics: new Dictionary<string, object> { ["update_version"] = _remote.Update.LatestVersion });
            AppendLog($"Launcher update {_remote.Update.LatestVersion} passed SHA-256 verification.");
            // The installer is started first and then the application exits. The button is not
            // re-enabled on this path.
            _status.Text = "Update verified. Starting installer..."; UpdaterService.StartInstaller(installer); Application.Exit();
        }
        catch (OperationCanceledException) { _status.Text = "Update cancelled"; button.Enabled = true; }
        catch (Exception exception) when (exception is HttpRequestException or IOException or InvalidDataException or UnauthorizedAccessException)
        { await _telemetry.TrackAsync("update.failed", "error", "Launcher update download or verification failed.", new Dictionary<string, object> { ["update_version"] = _remote.Update.LatestVersion }); ShowError("Update failed safely", exception); button.Enabled = true; }
    }
    /// <summary>
    /// Calls from worker threads re-post themselves to the UI thread, and the second pass appends a
    /// local-time HH:mm:ss stamp.
    /// </summary>
    private void AppendLog(string text) { if (IsDisposed) return; if (InvokeRequired) { BeginInvoke(() => AppendLog(text)); return; } _log.AppendText($"[{DateTime.Now:HH:mm:ss}] {text}{Environment.NewLine}"); }
    /// <summary>
    /// The name must be 3 to 16 ASCII letters, digits or underscores. For example, "Steve_42"
    /// passes, while "ab", "Hi there" and accented names fail.
    /// </summary>
    private static bool ValidateDisplayName(string value) => Regex.IsMatch(value, "^[A-Za-z0-9_]{3,16}$");
    /// <summary>
    /// Types are compared exactly and case-sensitively. "Classic &amp; alpha" covers both "Old
    /// alpha" and "Old beta", and any other channel name matches every type.
    /// </summary>
    private static bool MatchesChannel(string type, string channel) => channel switch { "Releases" => type == "Release", "Snapshots" => type == "Snapshot", "Classic & alpha" => type is "Old alpha" or "Old beta", _ => true };
    /// <summary>
    /// The folder is created first, so Explorer always has something to open. An empty or blank
    /// path does nothing.
    /// </summary>
    private static void OpenFolder(string path) { if (string.IsNullOrWhiteSpace(path)) return; Directory.CreateDirectory(path); Process.Start(new ProcessStartInfo("explorer.exe", path) { UseShellExecute = true }); }
    private static void OpenWebsite(string url) { if (!RemoteContentService.TrustedUrl(url)) return; Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
    /// <summary>
    /// Only live and cached content show a revision number; built-in content shows a fixed label.
    /// </summary>
    private string RemoteStateLabel() => _remoteSource switch { RemoteContentSource.Live => $"LIVE CONTENT • REVISION {_remote.Revision}", RemoteContentSource.Cache => $"OFFLINE CACHE • REVISION {_remote.Revision}", _ => "BUILT-IN OFFLINE CONTENT" };
    /// <summary>
    /// The resource is found by suffix, because manifest names carry a namespace prefix. If it is
    /// missing, a blank 2×2 bitmap stands in. Image.FromStream needs its stream open for the
    /// image's lifetime, so a Bitmap copy is returned and the stream and original can be disposed.
    /// </summary>
    private static Image LoadEmbeddedHero()
    {
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("hero-overworld-v2.png", StringComparison.OrdinalIgnoreCase));
        if (resourceName is null) return new Bitmap(2, 2);
        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        using var original = Image.FromStream(stream);
        return new Bitmap(original);
    }
    /// <summary>
    /// This is a vertical, auto-scrolling, non-wrapping flow, so sections stack in the order they
    /// are added.
    /// </summary>
    private static FlowLayoutPanel NewPage() => new() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(34, 28, 34, 34), BackColor = Paper };
    private static Panel Heading(string title, string description)
    {
        var panel = new Panel { Width = 960, Height = 92, BackColor = Paper };
        var heading = MakeLabel(title, 23, FontStyle.Bold, Ink); heading.Location = new Point(0, 0); var text = MakeLabel(description, 10, FontStyle.Regular, Muted); text.Location = new Point(2, 45); text.MaximumSize = new Size(860, 42); panel.Controls.Add(heading); panel.Controls.Add(text); return panel;
    }
    /// <summary>
    /// The 44-pixel top padding keeps docked children below the title label placed at y=14.
    /// </summary>
    private static Panel Section(string title, int height)
    {
        var panel = new Panel { Width = 960, Height = height, BackColor = Panel, Padding = new Padding(20, 44, 20, 16), Margin = new Padding(0, 0, 0, 14) };
        // The border is inset by 1 pixel and sized Width−3 by Height−3 so the 2-pixel pen stays
        // inside the panel. A 7-pixel green stripe is painted down the left edge.
        panel.Paint += (_, args) => { using var pen = new Pen(Ink, 2); args.Graphics.DrawRectangle(pen, 1, 1, panel.Width - 3, panel.Height - 3); using var green = new SolidBrush(Green); args.Graphics.FillRectangle(green, 1, 1, 7, panel.Height - 3); };
        var label = MakeLabel(title, 11, FontStyle.Bold, Ink); label.Location = new Point(20, 14); panel.Controls.Add(label); return panel;
    }
    private static FlowLayoutPanel Row(int height) => new() { Dock = DockStyle.Top, Height = height, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Padding = new Padding(0, 3, 0, 0) };
    private static ComboBox NewComboBox(int width) => new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = width };
    /// <summary>
    /// Columns are added in the same order ApplyVersionFilter fills the sub-items. HideSelection is
    /// false so the chosen row stays highlighted when the list loses focus.
    /// </summary>
    private static ListView NewVersionList() { var list = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, BorderStyle = BorderStyle.None, BackColor = Color.White }; list.Columns.Add("Version", 250); list.Columns.Add("Channel", 160); list.Columns.Add("Released", 150); list.Columns.Add("Status", 150); return list; }
    private static Label MakeLabel(string text, float size, FontStyle style, Color color) => new() { Text = text, AutoSize = true, ForeColor = color, Font = new Font("Segoe UI", size, style) };
    /// <summary>
    /// UseMnemonic is off so "&amp;" in captions such as "Install &amp; play" is drawn literally
    /// instead of marking an access key. The hover colour is the back colour lightened slightly.
    /// </summary>
    private static Button MakeButton(string text, Color back, Color fore) { var button = new Button { Text = text, AutoSize = false, Height = 38, FlatStyle = FlatStyle.Flat, BackColor = back, ForeColor = fore, Font = new Font("Segoe UI", 9f, FontStyle.Bold), Cursor = Cursors.Hand, UseMnemonic = false }; button.FlatAppearance.BorderColor = back; button.FlatAppearance.MouseOverBackColor = ControlPaint.Light(back, .08f); return button; }
}
