using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>The in-place save path of <see cref="ProjectFile"/>: adds only what changed to the package
/// the last save wrote (<see cref="PackageSaveState"/>).</summary>
/// <remarks>The members the package already holds with the same bytes stay where they are. What changed
/// is written from the start of the old central directory on, followed by a new central directory that
/// lists the kept members and the new ones; the members it no longer lists are left behind as stale
/// bytes until a full rewrite compacts the package.</remarks>
internal static class PackageAppender
{
    const uint LocalSignature = 0x04034b50, DirectorySignature = 0x02014b50, EndSignature = 0x06054b50,
        DescriptorSignature = 0x08074b50;

    /// <summary>One member of the package's central directory: its record as stored, and the bytes its
    /// local header, data and descriptor take.</summary>
    sealed record Member(byte[] Record, long Span);

    /// <summary>What the new central directory lists, in the order a full rewrite writes it: a kept
    /// member, or the bytes or asset to write.</summary>
    sealed record Slot(string Name, Member? Kept, byte[]? Bytes, Asset? Asset);

    /// <summary>Appends <paramref name="content"/> to the package at <paramref name="fullPath"/>, or returns
    /// null when it cannot or should not (the options ask for a compaction, or too little would be
    /// reused), so the caller rewrites the whole package.</summary>
    public static PackageSaveResult? TryAppend(ProjectFile.PackageContent content, IAssetStore assets,
        string fullPath, PackageSaveState state)
    {
        // A journal still beside the package means it is not as the state recorded it.
        if (File.Exists(PackageJournal.PathFor(fullPath))) return null;
        FileStream fs;
        try { fs = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }

        var journaled = false;
        try
        {
            long start, stale;
            var fingerprints = new Dictionary<string, AssetFingerprint>(StringComparer.Ordinal);
            var digests = new Dictionary<string, AssetDigest>(StringComparer.Ordinal);
            List<Slot> slots;
            using (fs)
            {
                if (ReadDirectory(fs) is not { } directory) return null;
                (start, var members) = directory;

                slots = [new Slot(ProjectFile.ProjectEntry, null, content.Manifest, null)];
                foreach (var part in content.Parts)
                {
                    // A part is kept when the state recorded the same SHA-256 for the member.
                    var same = state.Parts.TryGetValue(part.Name, out var sha) && sha == part.Sha256;
                    slots.Add(same && members.TryGetValue(part.Name, out var member)
                        ? new Slot(part.Name, member, null, null)
                        : new Slot(part.Name, null, part.Bytes.ToArray(), null));
                }
                foreach (var owner in content.Assets.Owners)
                {
                    if (ProjectFile.FingerprintOf(assets, owner.Asset) is { } fp) fingerprints[owner.Entry] = fp;
                    digests[owner.Entry] = owner.Digest;
                    // An asset is kept when the state recorded the same digest for its entry.
                    var same = state.Digests.TryGetValue(owner.Entry, out var digest) && digest == owner.Digest;
                    slots.Add(same && members.TryGetValue(owner.Entry, out var member)
                        ? new Slot(owner.Entry, member, null, null)
                        : new Slot(owner.Entry, null, null, owner.Asset));
                }
                if (content.IsSplit)
                    slots.Add(new Slot("project.backup.json", null, content.Manifest, null));

                // Everything before the old central directory that no kept member takes is stale
                // after this append: the members dropped now and those earlier appends left behind.
                var kept = slots.Where(s => s.Kept is not null).ToList();
                var reusedBytes = kept.Sum(s => s.Kept!.Span);
                stale = start - reusedBytes;
                var options = state.Options;
                if (kept.Count == 0 || kept.Count < options.MinReusedParts)
                    return null;
                // Below MinReusedBytes of stale bytes the package is never compacted.
                if (stale >= options.MinReusedBytes && (stale > options.CompactWhenStaleBytes || stale > options.CompactWhenStaleRatio * fs.Length))
                    return null;

                PackageJournal.Begin(fullPath, fs, start);
                journaled = true;

                fs.Position = start;
                var records = new List<byte[]>(slots.Count);
                foreach (var slot in slots)
                {
                    if (slot.Kept is not null) { records.Add(slot.Kept.Record); continue; }
                    // Already-compressed media is stored as is, as the full rewrite does.
                    using var src = slot.Bytes is not null ? new MemoryStream(slot.Bytes) : assets.OpenReadOnce(slot.Asset!);
                    records.Add(WriteMember(fs, slot.Name, src,
                        stored: slot.Asset?.Kind is AssetKind.Image or AssetKind.Audio or AssetKind.Video));
                }
                WriteDirectory(fs, records);
                fs.SetLength(fs.Position);
                fs.Flush(flushToDisk: true);

                // The package is checked through the handle that wrote it; a bad write is undone below.
                ProjectFile.Verify(fs, content, content.Assets.Owners.Select(o => o.Entry));
                PackageJournal.Complete(fullPath);
            }

            state.Record(fullPath, assets.RootDirectory, fingerprints, stale,
                content.Parts.ToDictionary(p => p.Name, p => p.Sha256, StringComparer.Ordinal),
                content.IsSplit ? digests : null);
            var length = new FileInfo(fullPath).Length;
            return new PackageSaveResult(true, length - start, slots.Count(s => s.Kept is not null), stale);
        }
        catch (Exception ex) when (!journaled && ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // Nothing was written yet: the full rewrite takes over.
            return null;
        }
        catch (Exception ex) when (journaled)
        {
            // The package goes back to the last complete save; when even that fails, the journal
            // stays for the next open or check to settle.
            fs.Dispose();
            PackageJournal.Recover(fullPath);
            state.Reset();
            if (ex is IOException or UnauthorizedAccessException or InvalidDataException) return null;
            throw;
        }
    }

    /// <summary>The package's central directory start and members by name, or null when this package
    /// cannot be appended to in place (a zip64 or unexpected layout).</summary>
    static (long Start, Dictionary<string, Member> Members)? ReadDirectory(FileStream fs)
    {
        var length = fs.Length;
        var tail = new byte[(int)Math.Min(length, 22 + ushort.MaxValue)];
        fs.Position = length - tail.Length;
        fs.ReadExactly(tail);
        var at = tail.AsSpan().LastIndexOf("PK\u0005\u0006"u8);
        if (at < 0 || at + 22 + U16(tail, at + 20) != tail.Length) return null;
        int count = U16(tail, at + 10);
        long size = U32(tail, at + 12), start = U32(tail, at + 16);
        if (count == ushort.MaxValue || start + size != length - tail.Length + at) return null;

        var directory = new byte[size];
        fs.Position = start;
        fs.ReadExactly(directory);
        var members = new Dictionary<string, Member>(StringComparer.Ordinal);
        var header = new byte[30];
        for (int pos = 0, i = 0; i < count; i++)
        {
            if (directory.Length - pos < 46 || U32(directory, pos) != DirectorySignature) return null;
            int nameLength = U16(directory, pos + 28);
            var recordLength = 46 + nameLength + U16(directory, pos + 30) + U16(directory, pos + 32);
            long compressed = U32(directory, pos + 20), offset = U32(directory, pos + 42);
            if (directory.Length - pos < recordLength || compressed == uint.MaxValue
                || U32(directory, pos + 24) == uint.MaxValue || offset == uint.MaxValue)
                return null;
            var name = Encoding.UTF8.GetString(directory, pos + 46, nameLength);

            fs.Position = offset;
            fs.ReadExactly(header);
            if (U32(header, 0) != LocalSignature) return null;
            var span = 30L + U16(header, 26) + U16(header, 28) + compressed;
            if ((U16(directory, pos + 8) & 8) != 0)
            {
                // A data descriptor follows the data, with or without its signature.
                fs.Position = offset + span;
                fs.ReadExactly(header.AsSpan(0, 4));
                span += U32(header, 0) == DescriptorSignature ? 16 : 12;
            }
            if (offset + span > start || !members.TryAdd(name, new Member(directory[pos..(pos + recordLength)], span)))
                return null;
            pos += recordLength;
        }
        return (start, members);
    }

    /// <summary>Writes one member at the stream's position and returns its central directory record.</summary>
    static byte[] WriteMember(FileStream fs, string name, Stream source, bool stored)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var offset = fs.Position;
        var header = new byte[30 + nameBytes.Length];
        var now = DateTime.Now;
        BinaryPrimitives.WriteUInt32LittleEndian(header, LocalSignature);
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(4), 20);
        // Bit 11: the name is UTF-8.
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(6), (ushort)(Ascii.IsValid(name) ? 0 : 0x800));
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(8), (ushort)(stored ? 0 : 8));
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(10), (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2)));
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(12), (ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day));
        BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(26), (ushort)nameBytes.Length);
        nameBytes.CopyTo(header, 30);
        fs.Write(header);

        var dataStart = fs.Position;
        var crc = uint.MaxValue;
        long size = 0;
        using (var deflate = stored ? null : new DeflateStream(fs, CompressionLevel.Optimal, leaveOpen: true))
        {
            var buffer = new byte[81920];
            for (int n; (n = source.Read(buffer)) > 0; size += n)
            {
                crc = Crc32.Append(crc, buffer.AsSpan(0, n));
                (deflate ?? (Stream)fs).Write(buffer, 0, n);
            }
        }
        var end = fs.Position;
        var compressed = end - dataStart;
        if (size > uint.MaxValue - 1 || compressed > uint.MaxValue - 1 || offset > uint.MaxValue - 1)
            throw new IOException($"{name} is too large to append; the package is rewritten instead.");

        // The checksum and sizes are known now: they go into the local header and the record.
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(14), Crc32.Finish(crc));
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(18), (uint)compressed);
        BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(22), (uint)size);
        fs.Position = offset;
        fs.Write(header);
        fs.Position = end;

        var record = new byte[46 + nameBytes.Length];
        BinaryPrimitives.WriteUInt32LittleEndian(record, DirectorySignature);
        BinaryPrimitives.WriteUInt16LittleEndian(record.AsSpan(4), 20);
        header.AsSpan(4, 26).CopyTo(record.AsSpan(6));
        BinaryPrimitives.WriteUInt32LittleEndian(record.AsSpan(42), (uint)offset);
        nameBytes.CopyTo(record, 46);
        return record;
    }

    /// <summary>Writes the central directory and its end record at the stream's position.</summary>
    static void WriteDirectory(FileStream fs, List<byte[]> records)
    {
        if (records.Count >= ushort.MaxValue)
            throw new IOException("The package has too many members to append to; it is rewritten instead.");
        var start = fs.Position;
        foreach (var record in records) fs.Write(record);
        var size = fs.Position - start;
        if (start + size > uint.MaxValue - 1)
            throw new IOException("The package is too large to append to; it is rewritten instead.");
        var end = new byte[22];
        BinaryPrimitives.WriteUInt32LittleEndian(end, EndSignature);
        BinaryPrimitives.WriteUInt16LittleEndian(end.AsSpan(8), (ushort)records.Count);
        BinaryPrimitives.WriteUInt16LittleEndian(end.AsSpan(10), (ushort)records.Count);
        BinaryPrimitives.WriteUInt32LittleEndian(end.AsSpan(12), (uint)size);
        BinaryPrimitives.WriteUInt32LittleEndian(end.AsSpan(16), (uint)start);
        fs.Write(end);
    }

    static int U16(byte[] bytes, int at) => BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(at));
    static long U32(byte[] bytes, int at) => BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(at));
}

/// <summary>The marker an in-place save leaves beside the package while it writes, so an interrupted
/// save is settled before the package is read or replaced.</summary>
/// <remarks>It holds the package's length and the bytes the append overwrites (its central directory on),
/// with a checksum; a journal that fails the checksum was cut short before the package was touched.</remarks>
internal static class PackageJournal
{
    static ReadOnlySpan<byte> Magic => "NRJ1"u8;

    public static string PathFor(string fullPath) => fullPath + ".journal";

    /// <summary>Writes the journal of an append about to overwrite <paramref name="package"/> from
    /// <paramref name="start"/> on; it is on disk before this returns.</summary>
    public static void Begin(string fullPath, FileStream package, long start)
    {
        var journal = new byte[20 + (package.Length - start) + 4];
        Magic.CopyTo(journal);
        BinaryPrimitives.WriteInt64LittleEndian(journal.AsSpan(4), package.Length);
        BinaryPrimitives.WriteInt64LittleEndian(journal.AsSpan(12), start);
        package.Position = start;
        package.ReadExactly(journal.AsSpan(20, journal.Length - 24));
        BinaryPrimitives.WriteUInt32LittleEndian(journal.AsSpan(journal.Length - 4), Crc32.Compute(journal.AsSpan(0, journal.Length - 4)));
        using var fs = new FileStream(PathFor(fullPath), FileMode.CreateNew, FileAccess.Write, FileShare.None);
        fs.Write(journal);
        fs.Flush(flushToDisk: true);
    }

    /// <summary>Ends the journal of a finished save.</summary>
    public static void Complete(string fullPath)
    {
        var journal = PathFor(fullPath);
        if (File.Exists(journal)) File.Delete(journal);
    }

    /// <summary>Settles a save that was interrupted: the package gets back the bytes the append
    /// overwrote and its old length, so it is as its last complete save. A package that an append
    /// still holds, or that cannot be written, is left with its journal for a later try.</summary>
    public static void Recover(string fullPath)
    {
        var path = PathFor(fullPath);
        if (!File.Exists(path)) return;
        FileStream package;
        try { package = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None); }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException) { Complete(fullPath); return; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }
        using (package)
        {
            // Read while the package is held: an append that finished removed its journal first.
            if (!File.Exists(path)) return;
            var journal = File.ReadAllBytes(path);
            if (journal.Length >= 24 && journal.AsSpan(0, 4).SequenceEqual(Magic)
                && BinaryPrimitives.ReadUInt32LittleEndian(journal.AsSpan(journal.Length - 4)) == Crc32.Compute(journal.AsSpan(0, journal.Length - 4)))
            {
                var length = BinaryPrimitives.ReadInt64LittleEndian(journal.AsSpan(4));
                var start = BinaryPrimitives.ReadInt64LittleEndian(journal.AsSpan(12));
                package.Position = start;
                package.Write(journal.AsSpan(20, journal.Length - 24));
                package.SetLength(length);
                package.Flush(flushToDisk: true);
            }
            Complete(fullPath);
        }
    }
}
