/// <summary>
/// Derives a 32-byte key from a passphrase, and passes byte ranges of a buffer to
/// CryptoHelper.WipeRange.
/// </summary>
internal sealed class KeyDerivation
{
	public static byte[] DeriveKey(string passphrase)
	{
		byte[] key = new byte[32];
		CryptoHelper.DeriveKey(passphrase, ref key);
		return key;
	}

	public static void ApplyKeyRange(ref byte[] data, int offset, int count)
	{
		CryptoHelper.WipeRange(ref data, offset, count);
	}
}
