using System.Security.Cryptography;
using System.Text;

// Key helpers of KeyDerivation: a key derived from a passphrase, and a range of key material wiped.
internal static class CryptoHelper
{
    public static void DeriveKey(string passphrase, ref byte[] key)
    {
        using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passphrase), Encoding.UTF8.GetBytes("UbiquityRuntimeCE"), 1000))
        {
            key = derive.GetBytes(key.Length);
        }
    }

    public static void WipeRange(ref byte[] data, int offset, int count)
    {
        for (int i = offset; i < offset + count && i < data.Length; i++)
        {
            data[i] = 0;
        }
    }
}

// Version numbers of the firmware and runtime: major.minor.build packed as 8.8.16 bits.
internal static class FirmwareVersion
{
    public static string FormatVersion(uint major, uint minor, uint build)
    {
        return major + "." + minor + "." + build;
    }

    public static uint EncodeVersion(uint major, uint minor, uint build)
    {
        return (major & 0xff) << 24 | (minor & 0xff) << 16 | (build & 0xffff);
    }
}
