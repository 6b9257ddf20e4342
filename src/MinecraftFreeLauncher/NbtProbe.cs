using System.IO.Compression;
using System.Buffers.Binary;

namespace MinecraftFreeLauncher;

/// <summary>
/// Byte values are fixed by the format and must not be renumbered.
/// </summary>
internal enum NbtType : byte
{
    End = 0,
    Byte = 1,
    Short = 2,
    Int = 3,
    Long = 4,
    Float = 5,
    Double = 6,
    ByteArray = 7,
    String = 8,
    List = 9,
    Compound = 10,
    IntArray = 11,
    LongArray = 12,
}

/// <summary>
/// Records whether content came live, from cache, or built in.
/// </summary>
internal enum RemoteContentSource
{
    Live,
    Cache,
    BuiltIn,
}
