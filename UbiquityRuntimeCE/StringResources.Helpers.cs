// The helpers of GetResourceString: the sequence that mixes the table's stream key, and the entry cipher.
internal static class SequenceGenerators
{
    // The key schedule that mixes the table's stream key: an iterator (constructed in state -2 as a
    // sequence; GetResults gives its enumerator) over the first Length values of the linear congruential
    // generator x' = x * 1664525 + 1013904223 started at baseAmount. Length is the one that the table's
    // layout (entry offsets derived from the ids) was made for.
    internal sealed class TransformSequence : IResultSource<int>, IValueSource<int>
    {
        public const int Length = 2821;
        public int baseAmount;
        private int state;
        private int produced;
        private uint value;

        public TransformSequence(int state)
        {
            this.state = state;
        }

        public IValueSource<int> GetResults()
        {
            TransformSequence results = new TransformSequence(0);
            results.baseAmount = baseAmount;
            return results;
        }

        public bool MoveNext()
        {
            if (state == 0)
            {
                value = (uint)baseAmount;
                produced = 0;
                state = 1;
            }
            if (state != 1 || produced == Length)
            {
                state = -1;
                return false;
            }
            value = unchecked(value * 1664525u + 1013904223u);
            produced++;
            return true;
        }

        public int GetCurrent()
        {
            return unchecked((int)value);
        }

        // Ends the enumeration (the finally of the caller).
        public void Initialize()
        {
            state = -1;
        }
    }
}

internal static class CipherHelper
{
    // The entry's bytes XOR the entry key repeated; an entry without a key is stored plain.
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        if (key == null || key.Length == 0)
        {
            return data;
        }
        byte[] plain = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            plain[i] = (byte)(data[i] ^ key[i % key.Length]);
        }
        return plain;
    }
}
