/*
 * Parses NBT bytes into NbtCompound, NbtList and NbtTag objects and serialises them back in the
 * same layout. Read removes a gzip wrapper if there is one. It then hands the bytes to a Reader
 * that walks them with one cursor, recursing through Payload for nested lists and compounds. Write
 * mirrors this through WritePayload and WriteString, keeping compound entry order and list element
 * types.
 */
using System.IO.Compression;
using System.Text;
using System.Buffers.Binary;

namespace MinecraftFreeLauncher;

/// <summary>
/// Values are the one-byte type ids on the wire; Reader casts raw bytes to this enum, so an id
/// outside 1 to 12 reaches Payload's default case and throws.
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

internal enum RemoteContentSource
{
    Live,
    Cache,
    BuiltIn,
}

/// <summary>
/// A tag's payload, as its type says: sbyte, short, int, long, float, double, byte[], string,
/// NbtList, NbtCompound, int[] or long[].
/// </summary>
internal sealed record NbtTag(NbtType Type, object Value);

/// <summary>
/// ElementType is kept even when Items is empty, so an empty list is written back with the type
/// byte it was read with.
/// </summary>
internal sealed record NbtList(NbtType ElementType, List<object> Items);

/// <summary>
/// Named tags in file order, so a compound is written back as it was read.
/// </summary>
internal sealed class NbtCompound : List<KeyValuePair<string, NbtTag>>
{
    /// <summary>
    /// Returns the payload of the first entry with that name, not its NbtTag; a missing name yields
    /// a default pair whose Value is null, so the result is null.
    /// </summary>
    public object? Get(string name) => this.FirstOrDefault(entry => entry.Key == name).Value?.Value;
}

/// <summary>
/// Reads and writes the game's NBT files (big-endian; gzip-compressed ones are recognised by their
/// header). A truncated or malformed file throws InvalidDataException.
/// </summary>
internal static class NbtProbe
{
    public static (string Name, NbtCompound Root) Read(byte[] data)
    {
        // 0x1f 0x8b is the gzip header; the whole file is inflated into memory before parsing.
        if (data.Length >= 2 && data[0] == 0x1f && data[1] == 0x8b)
        {
            using var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var plain = new MemoryStream();
            gzip.CopyTo(plain);
            data = plain.ToArray();
        }
        var reader = new Reader(data);
        // The first byte must be the Compound id (10); the root name string follows, then the
        // compound's entries.
        if ((NbtType)reader.Take(1)[0] != NbtType.Compound) throw new InvalidDataException("The NBT root is not a compound.");
        return (reader.String(), (NbtCompound)reader.Payload(NbtType.Compound));
    }

    /// <summary>
    /// Uncompressed, as the game writes servers.dat.
    /// </summary>
    public static byte[] Write(string name, NbtCompound root)
    {
        using var stream = new MemoryStream();
        stream.WriteByte((byte)NbtType.Compound);
        WriteString(stream, name);
        WritePayload(stream, NbtType.Compound, root);
        return stream.ToArray();
    }

    private static void WritePayload(Stream stream, NbtType type, object value)
    {
        // Eight bytes fit the widest fixed-size value; shorter types write only the leading slice
        // that was filled.
        Span<byte> buffer = stackalloc byte[8];
        // Each cast unboxes, so Value must hold exactly the CLR type listed on NbtTag; a boxed int
        // under a Short tag throws InvalidCastException.
        switch (type)
        {
            case NbtType.Byte: stream.WriteByte((byte)(sbyte)value); break;
            case NbtType.Short: BinaryPrimitives.WriteInt16BigEndian(buffer, (short)value); stream.Write(buffer[..2]); break;
            case NbtType.Int: BinaryPrimitives.WriteInt32BigEndian(buffer, (int)value); stream.Write(buffer[..4]); break;
            case NbtType.Long: BinaryPrimitives.WriteInt64BigEndian(buffer, (long)value); stream.Write(buffer); break;
            // Floats and doubles travel as their raw IEEE bits in big-endian order, matching
            // Reader's Int32BitsToSingle and Int64BitsToDouble.
            case NbtType.Float: BinaryPrimitives.WriteInt32BigEndian(buffer, BitConverter.SingleToInt32Bits((float)value)); stream.Write(buffer[..4]); break;
            case NbtType.Double: BinaryPrimitives.WriteInt64BigEndian(buffer, BitConverter.DoubleToInt64Bits((double)value)); stream.Write(buffer); break;
            case NbtType.ByteArray: var bytes = (byte[])value; WritePayload(stream, NbtType.Int, bytes.Length); stream.Write(bytes, 0, bytes.Length); break;
            case NbtType.String: WriteString(stream, (string)value); break;
            case NbtType.List:
                // Items carry no type bytes or names of their own, only payloads after the element
                // type and four-byte count.
                var list = (NbtList)value; stream.WriteByte((byte)list.ElementType); WritePayload(stream, NbtType.Int, list.Items.Count);
                foreach (var item in list.Items) WritePayload(stream, list.ElementType, item);
                break;
            case NbtType.Compound:
                foreach (var entry in (NbtCompound)value) { stream.WriteByte((byte)entry.Value.Type); WriteString(stream, entry.Key); WritePayload(stream, entry.Value.Type, entry.Value.Value); }
                // Reader's compound loop stops on this End byte; without it the reader would take
                // the following bytes as more entries.
                stream.WriteByte((byte)NbtType.End);
                break;
            case NbtType.IntArray: var ints = (int[])value; WritePayload(stream, NbtType.Int, ints.Length); foreach (var item in ints) WritePayload(stream, NbtType.Int, item); break;
            case NbtType.LongArray: var longs = (long[])value; WritePayload(stream, NbtType.Int, longs.Length); foreach (var item in longs) WritePayload(stream, NbtType.Long, item); break;
            default: throw new InvalidDataException($"NBT tag type {type} cannot be written.");
        }
    }

    private static void WriteString(Stream stream, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        Span<byte> length = stackalloc byte[2];
        // The checked cast throws OverflowException once the UTF-8 form passes 65535 bytes;
        // non-ASCII characters count more than once, as "é" takes 2.
        BinaryPrimitives.WriteUInt16BigEndian(length, checked((ushort)bytes.Length));
        stream.Write(length);
        stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Walks data with one forward cursor that each Take advances, so Payload calls must follow the
    /// order the bytes were written in.
    /// </summary>
    private sealed class Reader(byte[] data)
    {
        private int _position;

        public ReadOnlySpan<byte> Take(int count)
        {
            // Comparing against the remaining length rather than adding to _position avoids
            // overflow; a negative count, such as a corrupt ByteArray length, fails here too.
            if (count < 0 || count > data.Length - _position) throw new InvalidDataException("The NBT data is truncated or malformed.");
            _position += count;
            return data.AsSpan(_position - count, count);
        }

        /// <summary>
        /// Bytes 00 03 followed by three bytes give a length of 3 and decode those three bytes as
        /// UTF-8.
        /// </summary>
        public string String() => Encoding.UTF8.GetString(Take(BinaryPrimitives.ReadUInt16BigEndian(Take(2))).ToArray());

        public object Payload(NbtType type)
        {
            switch (type)
            {
                case NbtType.Byte: return (sbyte)Take(1)[0];
                case NbtType.Short: return BinaryPrimitives.ReadInt16BigEndian(Take(2));
                case NbtType.Int: return BinaryPrimitives.ReadInt32BigEndian(Take(4));
                case NbtType.Long: return BinaryPrimitives.ReadInt64BigEndian(Take(8));
                case NbtType.Float: return BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32BigEndian(Take(4)));
                case NbtType.Double: return BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(Take(8)));
                case NbtType.ByteArray: return Take((int)Payload(NbtType.Int)).ToArray();
                case NbtType.String: return String();
                case NbtType.List:
                    var elementType = (NbtType)Take(1)[0];
                    // Count() runs before any element is read, and a zero count never calls
                    // Payload, so an empty list whose element type is End (0) reads without error.
                    return new NbtList(elementType, Enumerable.Range(0, Count()).Select(_ => Payload(elementType)).ToList());
                case NbtType.Compound:
                    var compound = new NbtCompound();
                    // Entries are appended until an End type byte; duplicate names are kept in
                    // order, and Get returns the first.
                    for (var tagType = (NbtType)Take(1)[0]; tagType != NbtType.End; tagType = (NbtType)Take(1)[0])
                    {
                        compound.Add(new(String(), new NbtTag(tagType, Payload(tagType))));
                    }
                    return compound;
                case NbtType.IntArray: return Enumerable.Range(0, Count()).Select(_ => (int)Payload(NbtType.Int)).ToArray();
                case NbtType.LongArray: return Enumerable.Range(0, Count()).Select(_ => (long)Payload(NbtType.Long)).ToArray();
                default: throw new InvalidDataException($"Unknown NBT tag type {(byte)type}.");
            }
        }

        /// <summary>
        /// List and array counts are checked here so a negative value becomes InvalidDataException
        /// instead of an error from Enumerable.Range.
        /// </summary>
        private int Count() => (int)Payload(NbtType.Int) is >= 0 and var count ? count : throw new InvalidDataException("The NBT length is negative.");
    }
}
