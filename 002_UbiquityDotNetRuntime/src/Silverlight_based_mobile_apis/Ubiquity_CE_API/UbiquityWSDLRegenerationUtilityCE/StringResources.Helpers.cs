// The helpers of GetResourceString: the sequence that mixes the table's stream key, and the entry cipher.
internal static class SequenceGenerators
{
    // Yields (count & 7) values baseAmount, baseAmount + 1, ...; its results start anew after Initialize.
    internal sealed class TransformSequence : IResultSource<int>, IValueSource<int>
    {
        public int baseAmount;
        private readonly int count;
        private int index = -1;

        public TransformSequence(int count)
        {
            this.count = count & 7;
        }

        public IValueSource<int> GetResults()
        {
            TransformSequence results = new TransformSequence(count);
            results.baseAmount = baseAmount;
            return results;
        }

        public bool MoveNext()
        {
            if (index + 1 >= count)
            {
                return false;
            }
            index++;
            return true;
        }

        public int GetCurrent()
        {
            return baseAmount + index;
        }

        public void Initialize()
        {
            index = -1;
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
