/*
 * Returns strings by integer id from an encoded manifest resource of the executing assembly and
 * caches the results. The first call opens the resource through ResourceReader and reads either
 * one shared key or the per-entry key length. It also derives a stream key from seedSum and a
 * sequence generator. Each lookup turns the id into a 4-byte-aligned stream position and reads an
 * entry key and a header word. A header with one fixed value redirects to another id and the
 * lookup repeats; otherwise the header bits give flags and a payload length. The payload is
 * decrypted, possibly masked with the public key token, possibly decompressed by Decompress, then
 * decoded to text and stored in StringCache.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Threading;
internal static class StringResources
{
    private static StringFlags flags;
    /// <summary>
    /// Created on the first lookup and closed once the cache holds the expected number of strings;
    /// while it is null, the next uncached lookup reopens the resource.
    /// </summary>
    private static ResourceReader reader;
    private static int state;
    private static StringCache cache;
    /// <summary>
    /// When set, one key decrypts every entry and no per-entry key is read.
    /// </summary>
    private static byte[] sharedKey;
    /// <summary>
    /// Added to by the static constructor and consumed by the first initialisation, which resets it
    /// to zero.
    /// </summary>
    private static int seedSum;
    /// <summary>
    /// Hash saved by initialisation and reused by later lookups and for unmasking per-entry keys.
    /// </summary>
    private static int streamKey;
    /// <summary>
    /// Null when the assembly has no public key token; an empty token is normalised to null.
    /// </summary>
    private static byte[] publicKeyToken;
    /// <summary>
    /// Fixed length of the per-entry keys; -1 means each entry stores its own length.
    /// </summary>
    private static short keyLength;
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        int seed;
        int mix;
        seed = 1018058841;
        mix = seed ^ 1457699170;
        cache = new StringCache(765365497 + seed ^ mix);
        flags = StringFlags.Enabled | flags;
        seedSum += -~-~-~~-~((seed ^ 210637693) - mix);
    }
    /// <summary>
    /// Fills target from an LZ-style stream. A control byte supplies eight flags, least significant
    /// bit first. A clear flag copies one literal byte. A set flag reads two bytes: the top six
    /// bits of the first, plus 3, give the length, and the low ten bits of the pair give the
    /// backward distance. For the bytes 0x0D 0x05 that means 6 bytes copied from 261 bytes back.
    /// Copying byte by byte lets a short distance repeat a pattern, and a distance beyond the
    /// written output stops decoding, leaving the rest zero.
    /// </summary>
    private static void Decompress(byte[] source, int position, byte[] target)
    {
        int written;
        int control;
        int bit;
        int targetLength;
        int count;
        int from;
        written = 0;
        control = 0;
        bit = 128;
        targetLength = target.Length;
        while (written < targetLength)
        {
            // bit starts at 128, so the first shift reaches 0x100 and reads a control byte before
            // any data.
            if ((bit <<= 1) == 0x100)
            {
                bit = 1;
                control = source[position++];
            }
            if ((control & bit) != 0)
            {
                count = (source[position] >> 2) + 3;
                from = ((source[position] << 8 | source[position + 1]) & 0x3FF);
                position += 2;
                from = written - from;
                if (from < 0) return;
                while ((--count >= 0) && (written < targetLength))
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[position++];
            }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetResourceString(int id)
    {
        string result;
        int seed;
        int mix;
        StringCache cacheLock;
        string text;
        StringBuilder builder;
        Assembly assembly;
        AssemblyName assemblyName;
        Stream stream;
        int value;
        short firstKeyLength;
        int hash;
        int accumulator;
        int round;
        int item;
        int factor;
        int mixed;
        SequenceGenerators.TransformSequence sequence;
        IValueSource<int> values;
        char[] chars;
        int offset;
        byte[] key;
        short entryKeyLength;
        int index;
        int header;
        byte[] redirect;
        bool notCached;
        bool compressed;
        bool ansi;
        byte[] data;
        byte rotated;
        int variant;
        int length;
        byte[] plain;
        int number;
        seed = -1394332886;
        mix = 1449780822 - seed;
        cacheLock = cache;
        // The whole lookup, stream reads included, runs under the cache lock, because the reader's
        // stream position and the static fields are shared.
        Monitor.Enter(cacheLock);
        try
        {
            // Repeats only for redirect entries, each pass using the id taken from the redirect
            // record.
            while (true)
            {
                text = cache.Find(id);
                if (text != null)
                {
                    return text;
                }
                // Initialisation runs on the first lookup, and again whenever the reader has been
                // closed.
                if (reader == null)
                {
                    assembly = Assembly.GetExecutingAssembly();
                    state = state | 91816580 ^ seed ^ mix;
                    builder = new StringBuilder();
                    builder.Append((char)((value = -912180813 + seed + mix) >> 16)).Append((char)value);
                    builder.Append((char)(value = 912574031 - seed ^ mix)).Append((char)(value >> 16));
                    builder.Append((char)(value = (1702162460 ^ seed) - mix)).Append((char)(value >> 16));
                    builder.Append((char)(value = 593596419 - seed + mix)).Append((char)(value >> 16));
                    builder.Append((char)(value = seed + 480489483 - mix)).Append((char)(value >> 16));
                    builder.Append((char)(value = (seed ^ -90288138) + mix));
                    stream = assembly.GetManifestResourceStream(builder.ToString());
                    reader = new ResourceReader(stream);
                    // A non-zero first length means a shared key of that length follows; zero
                    // means the next value is the per-entry key length.
                    firstKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(seed + -56515750 ^ mix))));
                    if (firstKeyLength != 0)
                    {
                        sharedKey = reader.ReadBytes(firstKeyLength);
                    }
                    else
                    {
                        keyLength = (short)(reader.ReadInt16() ^ (short)(~-~-~-(-~~-~(56496874 - seed + mix))));
                    }
                    assemblyName = assembly.GetName();
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    // An empty token is treated like no token, so both take the same branch at the
                    // masking step.
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                    hash = seedSum;
                    seedSum = 0;
                    hash ^= (seed ^ -1431493481) - mix;
                    hash ^= (1128076991 + seed ^ mix);
                    accumulator = hash;
                    round = 56520819 - seed + mix;
                    sequence = new SequenceGenerators.TransformSequence(-1449780824 + seed | mix)
                    {
                        baseAmount = hash,
                    };
                    // The generator's values are folded into accumulator, and the finally block
                    // calls Initialize on them even if iteration throws.
                    values = ((IResultSource<int>)sequence).GetResults();
                    try
                    {
                        while (values.MoveNext())
                        {
                            item = values.GetCurrent();
                            accumulator ^= item - round;
                            round -= 3 + accumulator >> 8;
                        }
                    }
                    finally
                    {
                        if (values != null)
                        {
                            values.Initialize();
                        }
                    }
                    factor = accumulator ^ (-1319693698 ^ seed) - mix;
                    mixed = factor * (56525995 - seed + mix) % ((130622003 ^ seed) - mix);
                    hash ^= -1449065764 + seed + mix + -~~-(-~-~~(1449780517 - seed - mix));
                    hash ^= -~-~~-(-~~(-1385465007 ^ seed ^ mix));
                    hash += mixed;
                    state = state & seed + -1181345508 + mix ^ 1449787610 - seed - mix;
                    // Saved so that later lookups take the else branch and reuse the same hash.
                    streamKey = hash;
                    if (((int)flags & -~-~-~~-(-~~((seed ^ -90279956) + mix))) == 0)
                    {
                        state = 1449737152 - seed ^ mix;
                    }
                }
                else
                {
                    hash = streamKey;
                }
                // For this state value a fixed three-character string is returned without reading
                // the resource.
                if (state == seed + -1449736860 + mix)
                {
                    chars = new char[3];
                    chars[0] = (char)(1449780894 - seed ^ mix);
                    chars[1] = '0';
                    chars[2] = (char)((-90280442 ^ seed) + mix);
                    return new string(chars);
                }
                // The id is mixed with constants and hash, then shifted left two bits, so entries
                // sit on 4-byte boundaries; a mixed value of 5 seeks to position 20.
                offset = id ^ -766910292 + seed - mix ^ hash;
                offset ^= (seed ^ -239466579) + mix;
                offset <<= 2;
                reader.GetStream().Position = offset;
                if (sharedKey != null)
                {
                    key = sharedKey;
                }
                else
                {
                    // Only in the -1 mode is the length read from the stream, and it is unmasked
                    // with offset, so it depends on the entry's position.
                    if (keyLength == -1)
                    {
                        entryKeyLength = (short)(reader.ReadInt16() ^ 1449755840 - seed - mix ^ offset);
                    }
                    else
                    {
                        entryKeyLength = keyLength;
                    }
                    if (entryKeyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(entryKeyLength);
                        // Each key byte is XORed with one byte of streamKey chosen by index & 3:
                        // index 0 uses bits 0–7, index 1 bits 8–15, and index 4 bits 0–7 again.
                        for (index = 0; index != key.Length; index++)
                        {
                            key[index] ^= (byte)(streamKey >> ((3 & index) << 3));
                        }
                    }
                }
                header = reader.ReadInt32() ^ offset ^ -~~-~-(-~-~~(1264696666 + seed ^ mix)) ^ hash;
                // Any header other than the redirect marker ends the loop and describes a real
                // payload.
                if (header != (56520700 - seed | mix))
                {
                    break;
                }
                redirect = reader.ReadBytes(4);
                id = 1473627650 + seed + mix ^ hash;
                // The four redirect bytes are rebuilt with byte 1 highest, then byte 3, byte 0 and
                // byte 2 lowest, and XORed with the negated mask to give the next id.
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }
            // Three header bits carry flags; after masking, the remaining bits are the length of
            // the encrypted payload.
            notCached = (header & 593391614 - seed + mix) != 0;
            compressed = (header & (1017221122 + seed ^ mix)) != 0;
            ansi = (header & (seed ^ -2057203706) - mix) != 0;
            header &= 211914753 + seed - mix;
            data = CipherHelper.Decrypt(key, reader.ReadBytes(header));
            // The token mask applies when token presence differs from the state test. Each byte
            // uses token[index & 7] rotated left by three bits, so 0x81 becomes 0x0C.
            if ((publicKeyToken != null) != (state != 58128516 - seed + mix))
            {
                for (index = 0; index < header; index++)
                {
                    rotated = publicKeyToken[7 & index];
                    rotated = (byte)(rotated << 3 | rotated >> 5);
                    data[index] = (byte)(data[index] ^ rotated);
                }
            }

            variant = state - 12;
            if (!compressed)
            {
                length = header;
                plain = data;
            }
            else
            {
                // A compressed payload starts with its decompressed length, built with byte 1
                // highest, then byte 3, byte 0 and byte 2 lowest; decompression begins after those
                // four bytes.
                length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[length];
                Decompress(data, 4, plain);
            }

            // Single-byte text widens each byte to one char; otherwise the bytes are read as
            // UTF-16 little-endian.
            if (ansi && variant == (-54982612 + seed ^ mix))
            {
                chars = new char[length];
                for (index = 0; index < length; index++)
                {
                    chars[index] = (char)plain[index];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }
            variant += (seed ^ -90280327) + mix + (variant & 3) << 5;
            // When variant does not match, the decoded text is replaced by a computed number
            // formatted with a one-character format string.
            if (variant != -54908772 + seed - mix)
            {
                number = header + id ^ (91216510 ^ seed ^ mix) ^ variant & 56521995 - seed + mix;
                builder = new StringBuilder();
                value = -56520630 + seed ^ mix;
                builder.Append((char)(byte)value);
                text = number.ToString(builder.ToString());
            }
            // Strings flagged as not cached are decoded again on every lookup.
            if (!notCached)
            {
                text = String.Intern(text);
                cache.Store(id, text);
                // Once the cache holds the expected count, the reader, token and shared key are
                // released, and cached ids no longer touch the stream.
                if (cache.GetCount() == 56521831 - seed + mix)
                {
                    reader.Close();
                    reader = null;
                    publicKeyToken = null;
                    sharedKey = null;
                }
            }
            result = text;
        }
        finally
        {
            Monitor.Exit(cacheLock);
        }
        return result;
    }
    /// <summary>
    /// Hash table from int ids to strings, using open addressing with linear probing. Its size
    /// stays a power of two, so key &amp; (size − 1) picks the start slot. Store grows the table as
    /// soon as it becomes more than half full, so a probe always reaches an empty slot.
    /// </summary>
    internal sealed class StringCache
    {
        private CacheEntry[] entries;
        private int count;
        public StringCache()
        {
            entries = new CacheEntry[16];
        }
        public StringCache(int capacity)
        {
            // Picks the smallest power of two that is at least 16 and at least twice capacity, so
            // capacity 100 gives 256; if doubling goes negative, 16 is used.
            int size;
            size = 16;
            capacity <<= 1;
            for (; (size < capacity) && (size > 0); size <<= 1) ;
            if (size < 0)
            {
                size = 16;
            }
            entries = new CacheEntry[size];
        }
        public int GetCount()
        {
            return count;
        }
        private void Grow()
        {
            CacheEntry[] oldEntries, newEntries;
            int oldSize, index, newSize, newCount;
            string entryValue;
            int entryKey, slot;
            oldEntries = entries;
            oldSize = oldEntries.Length;
            newSize = oldSize * 2;
            // Doubling stops once the size would overflow, and the table keeps its current size.
            if (newSize <= 0) return;
            newEntries = new CacheEntry[newSize];
            newCount = 0;
            for (index = 0; index < oldSize; index++)
            {
                if ((entryValue = oldEntries[index].Value) == null)
                    continue;
                entryKey = oldEntries[index].Key;
                // Entries are reinserted by their own keys, because slot positions depend on the
                // table size.
                slot = entryKey & newSize - 1;
                while (true)
                {
                    if (newEntries[slot].Value == null)
                    {
                        newEntries[slot].Value = entryValue;
                        newEntries[slot].Key = entryKey;
                        newCount++;
                        break;
                    }
                    slot++;
                    if (slot >= newSize)
                        slot = 0;
                }
            }
            entries = newEntries;
            count = newCount;
        }
        public string Find(int key)
        {
            CacheEntry[] table;
            int size, slot;
            string found;
            table = entries;
            size = table.Length;
            slot = key & size - 1;
            found = null;
            while (true)
            {
                // Empty slots have Key 0, so a lookup of id 0 ends at the first empty slot with a
                // null result.
                if (table[slot].Key == key)
                {
                    found = table[slot].Value;
                    break;
                }
                if (table[slot].Value == null) break;
                slot++;
                if (slot >= size)
                    slot = 0;
            }
            return found;
        }
        public void Store(int key, string value)
        {
            CacheEntry[] table;
            int size;
            int limit;
            int slot;
            bool empty;
            table = entries;
            size = table.Length;
            // A table of 32 grows when the 17th distinct key is stored.
            limit = size >> 1;
            slot = key & size - 1;
            while (true)
            {
                int slotKey;
                slotKey = table[slot].Key;
                empty = table[slot].Value == null;
                // Storing an existing key replaces its value without changing count.
                if (slotKey == key || empty)
                {
                    table[slot].Value = value;
                    if (empty)
                    {
                        table[slot].Key = key;
                        count++;
                        if (count > limit)
                            Grow();
                    }
                    return;
                }
                slot++;
                if (slot >= size)
                    slot = 0;
            }
        }
        internal struct CacheEntry
        {
            public int Key;
            public string Value;
        }
    }
    /// <summary>
    /// Reads little-endian integers and byte runs from the resource stream, whatever the machine's
    /// byte order.
    /// </summary>
    sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;
        public ResourceReader(Stream source)
        {
            stream = source;
            buffer = new byte[4];
        }
        public Stream GetStream()
        {
            Stream result;
            result = stream;
            return result;
        }
        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }
        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }
        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Loops until count bytes are in buffer and throws EndOfStreamException if the stream ends
        /// first; a count of 1 uses ReadByte instead.
        /// </summary>
        private void Fill(int count)
        {
            int position;
            int read;
            position = 0;
            read = 0;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, position, count - position);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                position += read;
            } while (position < count);
        }
        public void Close()
        {
            Stream current;
            current = stream;
            stream = null;
            // The fields are cleared before closing, so a second Close does nothing.
            if (current != null) current.Close();
            buffer = null;
        }
        /// <summary>
        /// Unlike Fill, a stream that ends early does not throw here; the returned array is trimmed
        /// to the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] bytes;
            int position;
            int read;
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            bytes = new byte[count];
            position = 0;
            do
            {
                read = stream.Read(bytes, position, count);
                if (read == 0) break;
                position += read;
                count -= read;
            } while (count > 0);
            if (position != bytes.Length)
            {
                byte[] trimmed;
                trimmed = new byte[position];
                Buffer.BlockCopy(bytes, 0, trimmed, 0, position);
                bytes = trimmed;
            }
            return bytes;
        }
    }
    [Flags]
    private enum StringFlags
    {
        None = 0,
        Enabled = 16
    }
}
