/*
 * Tests ManagedServerService.SyncAsync on a servers.dat built by hand in the test's folder: one
 * entry of the player's own plus the entries the service adds from a RemoteMultiplayer. Each later
 * call is given the addresses the previous call reported as managed, which tells it what it may
 * remove. Results are checked through the returned counts, the managed addresses, the ip values
 * read back with NbtProbe, and a byte search showing the player's entry is kept exactly.
 */
using System.IO.Compression;
using System.Text;

namespace MinecraftFreeLauncher.Tests;

public sealed class ManagedServerServiceTests
{
    /// <summary>
    /// The player's own entry as the game writes it, with tags the service does not know.
    /// </summary>
    private static readonly byte[] OwnEntry =
    [
        .. Tag(8, "name"), .. Text("My server"), .. Tag(8, "ip"), .. Text("home.example:25565"),
        .. Tag(1, "acceptTextures"), 1, .. Tag(4, "lastSeen"), 0, 0, 0, 0, 0, 0, 1, 2, .. Tag(11, "icon"), 0, 0, 0, 1, 0, 0, 0, 7, 0,
    ];

    private static readonly RemoteMultiplayer TwoServers = new(true, string.Empty, [new("Creative", "creative.blockhub.example"), new("Survival", "survival.blockhub.example")]);

    /// <summary>
    /// A two-byte length whose high byte is 0 and whose low byte is the char count, so it is right
    /// only for ASCII strings shorter than 256 characters.
    /// </summary>
    private static byte[] Text(string value) => [0, (byte)value.Length, .. Encoding.UTF8.GetBytes(value)];

    private static byte[] Tag(byte type, string name) => [type, .. Text(name)];

    /// <summary>
    /// An unnamed root holding the "servers" list, given a type byte and a four-byte count of one,
    /// then OwnEntry, then the root's closing zero byte.
    /// </summary>
    private static byte[] ServersDat() => [.. Tag(10, string.Empty), .. Tag(9, "servers"), 10, 0, 0, 0, 1, .. OwnEntry, 0];

    /// <summary>
    /// The ip of each entry in file order, null where an entry has none.
    /// </summary>
    private static List<string?> Addresses(string path) =>
        ((NbtList)NbtProbe.Read(File.ReadAllBytes(path)).Root.Get("servers")!).Items.Select(item => ((NbtCompound)item).Get("ip") as string).ToList();

    private static string GameFolder(LocalServer server, byte[] serversDat)
    {
        Directory.CreateDirectory(server.Directory);
        File.WriteAllBytes(Path.Combine(server.Directory, "servers.dat"), serversDat);
        return server.Directory;
    }

    /// <summary>
    /// Tries every start offset; for data shorter than part the range is empty and the result is
    /// false.
    /// </summary>
    private static bool Holds(byte[] data, byte[] part) =>
        Enumerable.Range(0, data.Length - part.Length + 1).Any(start => data.Skip(start).Take(part.Length).SequenceEqual(part));

    [Fact]
    public async Task The_players_entry_survives_and_a_dropped_server_is_removed_without_duplicates()
    {
        using var server = new LocalServer();
        var game = GameFolder(server, ServersDat());
        var service = new ManagedServerService();

        var first = await service.SyncAsync(game, TwoServers, [], CancellationToken.None);
        // The second call passes only Survival; the counts (1 added, 2 removed) show that every
        // previously managed entry is dropped and the current ones are added again, leaving
        // Survival once.
        var second = await service.SyncAsync(game, TwoServers with { Servers = [TwoServers.Servers[1]] }, first.ManagedAddresses.ToList(), CancellationToken.None);

        Assert.Equal((2, 0), (first.Added, first.Removed));
        Assert.Equal((1, 2, "survival.blockhub.example"), (second.Added, second.Removed, second.ManagedAddresses.Single()));
        Assert.Equal(["home.example:25565", "survival.blockhub.example"], Addresses(Path.Combine(game, "servers.dat")));
        Assert.True(Holds(File.ReadAllBytes(Path.Combine(game, "servers.dat")), OwnEntry));
    }

    [Fact]
    public async Task Multiplayer_off_removes_the_managed_entries_of_a_compressed_file()
    {
        using var server = new LocalServer();
        using var compressed = new MemoryStream();
        // The inner using closes the GZipStream before ToArray, so the gzip footer is written;
        // leaveOpen keeps the MemoryStream readable.
        using (var gzip = new GZipStream(compressed, CompressionMode.Compress, leaveOpen: true)) gzip.Write(ServersDat(), 0, ServersDat().Length);
        var game = GameFolder(server, compressed.ToArray());
        var service = new ManagedServerService();
        var first = await service.SyncAsync(game, TwoServers, [], CancellationToken.None);

        // With Enabled false both managed entries go, none are added, and the player's entry
        // stays.
        var off = await service.SyncAsync(game, TwoServers with { Enabled = false }, first.ManagedAddresses.ToList(), CancellationToken.None);

        Assert.Equal((0, 2), (off.Added, off.Removed));
        Assert.Empty(off.ManagedAddresses);
        Assert.Equal(["home.example:25565"], Addresses(Path.Combine(game, "servers.dat")));
    }

    [Fact]
    public async Task A_broken_file_throws_and_is_left_as_it_was()
    {
        using var server = new LocalServer();
        // A file cut after 30 bytes; the sync must throw and leave those bytes exactly as they
        // were.
        var broken = ServersDat().Take(30).ToArray();
        var game = GameFolder(server, broken);

        await Assert.ThrowsAsync<InvalidDataException>(() => new ManagedServerService().SyncAsync(game, TwoServers, [], CancellationToken.None));

        Assert.Equal(broken, File.ReadAllBytes(Path.Combine(game, "servers.dat")));
    }
}
