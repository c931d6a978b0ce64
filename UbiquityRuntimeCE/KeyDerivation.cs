internal sealed class KeyDerivation
{
	public static byte[] DeriveKey(string passphrase)
	{
		byte[] key = new byte[32];
		CryptoHelper.gpp(passphrase, ref key);
		return key;
	}

	public static void ApplyKeyRange(ref byte[] data, int offset, int count)
	{
		CryptoHelper.gpq(ref data, offset, count);
	}
}
