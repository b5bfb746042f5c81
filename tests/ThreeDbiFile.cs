/*
 * Parses an exported archive back into fields for assertions. The constructor unzips the v2.3dbi
 * entry into bytes and reads it front to back, so the order of its assignments is the file layout:
 * header, version, timestamp, licence type, ids, signature, colors, positions, indices, color and
 * id indices, then scenes. Every reader advances the shared position cursor, and bytes left over
 * after the scenes are rejected.
 */
using System.IO.Compression;
using System.Text;

/// <summary>
/// Reads the v2.3dbi entry of a .3dbi file: big-endian counts, lengths and values.
/// </summary>
internal class ThreeDbiFile
{
    private readonly byte[] bytes;
    /// <summary>
    /// Cursor into bytes; only Next moves it.
    /// </summary>
    private int position;

    public readonly string Header;
    public readonly uint Version;
    public readonly uint Timestamp;
    public readonly uint LicenseType;
    public readonly List<string> Ids;
    /// <summary>
    /// Everything before the signature, which the exporter hashes.
    /// </summary>
    public readonly byte[] SignedBytes;
    public readonly string Signature;
    public readonly List<byte[]> Colors;
    public readonly List<float[]> Positions;
    public readonly List<int> Indices;
    public readonly List<uint> ColorIndices;
    public readonly List<uint> IdIndices;
    public readonly List<(string Name, float[] Camera)> Scenes;

    public ThreeDbiFile(byte[] zip)
    {
        using var archive = new ZipArchive(new MemoryStream(zip));
        using var entry = new MemoryStream();
        // GetEntry returns null when the entry is missing, so a missing entry fails here with a
        // NullReferenceException.
        archive.GetEntry("v2.3dbi")!.Open().CopyTo(entry);
        bytes = entry.ToArray();

        Header = Encoding.UTF8.GetString(Next(4));
        Version = UInt();
        Timestamp = UInt();
        LicenseType = UInt();
        Ids = List(Text);
        // Taken right after the ids, so it covers the header, version, timestamp, licence type and
        // ids.
        SignedBytes = bytes.Take(position).ToArray();
        Signature = Text();
        Colors = List(() => Next(4));
        Positions = List(() => new[] { Float(), Float(), Float() });
        // The cast reinterprets the stored bits, so a stored 0xFFFFFFFF reads as -1; this is how
        // the negative edge marks appear.
        Indices = List(() => (int)UInt());
        ColorIndices = List(UInt);
        IdIndices = List(UInt);
        // Each scene is a name followed by six floats.
        Scenes = List(() => (Text(), new[] { Float(), Float(), Float(), Float(), Float(), Float() }));
        // This also fires when a text length ran past the end, since position then exceeds
        // bytes.Length.
        if (position != bytes.Length) throw new InvalidDataException("Bytes after the scenes.");
    }

    private byte[] Next(int count)
    {
        // Past the end, Skip and Take return fewer bytes without throwing, while position still
        // advances by count.
        var next = bytes.Skip(position).Take(count).ToArray();
        position += count;
        return next;
    }

    /// <summary>
    /// The file is big-endian. Reversing the four bytes suits BitConverter on a little-endian host,
    /// so 00 00 00 2A reads as 42.
    /// </summary>
    private uint UInt() => BitConverter.ToUInt32(Enumerable.Reverse(Next(4)).ToArray(), 0);
    private float Float() => BitConverter.ToSingle(Enumerable.Reverse(Next(4)).ToArray(), 0);
    /// <summary>
    /// A UInt byte length followed by that many UTF-8 bytes.
    /// </summary>
    private string Text() => Encoding.UTF8.GetString(Next((int)UInt()));
    /// <summary>
    /// A UInt count, then that many items read by calling item in order. ToList forces every read
    /// before the next field starts.
    /// </summary>
    private List<T> List<T>(Func<T> item) => Enumerable.Range(0, (int)UInt()).Select(_ => item()).ToList();
}
