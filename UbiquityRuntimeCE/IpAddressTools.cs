/*
 * Validates dotted IPv4 text, converts it to a number and closes sockets. Ipv4ToUInt32 checks with
 * IsValidIpv4 first, so any invalid address converts to 0.
 */
using System;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;

internal sealed class IpAddressTools
{
	public static bool IsValidIpv4(string ip)
	{
		System.Char[] CharArray = null;
		// The all-zero address is never valid.
		if (ip == "0.0.0.0")
			return false;

		if (String.IsNullOrEmpty(ip))
			return false;
		string[] PartIP = ip.Split(CharArray = new Char[]  {(Convert.ToChar(".")) });
		if (PartIP.Length == 4)
		{
			for (int i = 0; i < 4; i++)
			{
				string PartByte = PartIP[i];

				if (PartByte.Length == 0)
					return false;

				int result = 0;
				try
				{
					result = Int32.Parse(PartByte);
				}

				catch
				{
					return false;
				}

				// Each of the four parts must parse as an Int32 in 0 to 255; a parse failure also
				// returns false.
				if (result < 0 || result > 255)
					return false;
			}

			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Exceptions from shutdown or close are swallowed, and the caller's variable always ends up
	/// null.
	/// </summary>
	public static void CloseSocket(ref Socket sock)
	{
		try
		{
			if (sock != null)
			{
				try
				{
					if (sock.Connected)
						sock.Shutdown(SocketShutdown.Both);
				}

				catch
				{
				}

				sock.Close();
			}
		}
		catch
		{
		}
		sock = null;
	}

	/// <summary>
	/// "a.b.c" gives "a"; input without a dot comes back unchanged.
	/// </summary>
	public static string TrimAfterFirstSeparator(string superdomain)
	{
		if (superdomain.IndexOf(".") == -1)
			return superdomain;

		string subdomain = superdomain.Substring(0, superdomain.IndexOf("."));
		return subdomain;
	}

	public static uint Ipv4ToUInt32(string ip)
	{
		System.Char[] CharArray = null;
		uint bindiin = 0;
		if (IsValidIpv4(ip))
		{
			string[] PartIP = ip.Split(CharArray = new Char[]  {(Convert.ToChar(".")) });
			if (PartIP.Length == 4)
			{
				for (int i = 0; i < 3; i++)
				{
					bindiin += UInt32.Parse(PartIP[i]);
					bindiin = bindiin << 8;
				}
				bindiin += UInt32.Parse(PartIP[3]);
			}
		}
		return bindiin;
	}
}
