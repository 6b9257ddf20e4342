namespace MinecraftFreeLauncher;

/// <summary>
/// Keeps the website's managed servers in the game's Multiplayer list (servers.dat) beside the
/// player's own entries, which are never touched.
/// </summary>
internal sealed class ManagedServerService
{
    /// <summary>
    /// Entries whose ip matches a managed address are replaced, whether the address was managed
    /// before or is managed now, and the match ignores case. All other entries keep their order and
    /// every tag they hold.
    /// </summary>
    public async Task<ManagedServerSyncResult> SyncAsync(string gameDirectory, RemoteMultiplayer multiplayer, IReadOnlyCollection<string> lastManagedAddresses, CancellationToken cancellationToken)
    {
        var path = Path.Combine(gameDirectory, "servers.dat");
        // With no file, the list starts empty under an empty root name.
        var (name, root) = File.Exists(path) ? NbtProbe.Read(File.ReadAllBytes(path)) : (string.Empty, new NbtCompound());
        // Only the first server of each address counts, case ignored. When disabled the list is
        // empty, so the sync only removes.
        var servers = multiplayer.Enabled ? multiplayer.Servers.GroupBy(server => server.Address, StringComparer.OrdinalIgnoreCase).Select(group => group.First()).ToList() : [];
        // Last sync's addresses are included so servers the website has dropped since then are
        // removed too.
        var managed = new HashSet<string>(lastManagedAddresses.Concat(servers.Select(server => server.Address)), StringComparer.OrdinalIgnoreCase);
        var list = root.Get("servers") as NbtList ?? new NbtList(NbtType.Compound, []);
        // An empty list of any element type is accepted and is written back as a compound list.
        if (list.ElementType != NbtType.Compound && list.Items.Count > 0) throw new InvalidDataException("servers.dat holds no server list.");
        // Entries with no string ip are the player's and always stay.
        var kept = list.Items.Where(item => !(((NbtCompound)item).Get("ip") is string address && managed.Contains(address))).ToList();
        // Counts re-added entries as well: two managed entries on disk with one still listed gives
        // Removed 2 and Added 1.
        var removed = list.Items.Count - kept.Count;
        kept.AddRange(servers.Select(server => new NbtCompound { new("name", new NbtTag(NbtType.String, server.Name)), new("ip", new NbtTag(NbtType.String, server.Address)) }));
        // Removes every "servers" entry so only one remains after the Add below.
        root.RemoveAll(entry => entry.Key == "servers");
        root.Add(new("servers", new NbtTag(NbtType.List, new NbtList(NbtType.Compound, kept))));
        // Cancellation is checked before anything touches the disk.
        cancellationToken.ThrowIfCancellationRequested();
        // Written beside the file first, so a failed write leaves the old list whole.
        Directory.CreateDirectory(gameDirectory);
        // FileMode.Create overwrites a temporary file left by an earlier failed run.
        var temporaryPath = path + ".tmp";
        using (var stream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true))
        {
            var bytes = NbtProbe.Write(name, root);
            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
        }
        // Replaces the old file in one step, so readers see either the old list or the new one.
        File.Move(temporaryPath, path, overwrite: true);
        // The caller passes ManagedAddresses back as lastManagedAddresses on the next sync. Added
        // is every current server, even one already on disk.
        return new ManagedServerSyncResult(servers.Select(server => server.Address).ToList(), servers.Count, removed);
    }
}

internal sealed record ManagedServerSyncResult(IReadOnlyList<string> ManagedAddresses, int Added, int Removed);
