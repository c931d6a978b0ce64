using System;

internal static class ZlibWrapper
{
	public static byte[] Compress(byte[] data)
	{
		byte[] result = null;
		nint source = IntPtr.Zero;
		nint dest = IntPtr.Zero;
		try
		{
			source = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
			System.Runtime.InteropServices.Marshal.Copy(data, 0, source, data.Length);
			uint destLength = ZlibWrapper.ZlibNative.GetCompressBound((uint)data.Length);
			dest = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)destLength);
			int status = ZlibWrapper.ZlibNative.CompressBuffer(dest, ref destLength, source, (uint)data.Length, -1);
			if (status < 0)
			{
				throw new Exception(StringResources.GetResourceString(-1190931565));
			}
			byte[] buffer = new byte[(int)destLength];
			System.Runtime.InteropServices.Marshal.Copy(dest, buffer, 0, (int)destLength);
			result = buffer;
		}
		catch
		{
		}
		finally
		{
			if (source != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(source);
			}
			if (dest != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(dest);
			}
		}
		return result;
	}
	public static byte[] Decompress(byte[] data, int uncompressedLength)
	{
		byte[] result = null;
		nint source = IntPtr.Zero;
		nint dest = IntPtr.Zero;
		try
		{
			source = System.Runtime.InteropServices.Marshal.AllocHGlobal(data.Length);
			System.Runtime.InteropServices.Marshal.Copy(data, 0, source, data.Length);
			uint destLength = (uint)uncompressedLength;
			dest = System.Runtime.InteropServices.Marshal.AllocHGlobal(uncompressedLength);
			int status = ZlibWrapper.ZlibNative.UncompressBuffer(dest, ref destLength, source, (uint)data.Length);
			if (status < 0)
			{
				throw new Exception(StringResources.GetResourceString(-1190932411));
			}
			byte[] buffer = new byte[(int)destLength];
			System.Runtime.InteropServices.Marshal.Copy(dest, buffer, 0, (int)destLength);
			result = buffer;
		}
		catch
		{
		}
		finally
		{
			if (source != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(source);
			}
			if (dest != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(dest);
			}
		}
		return result;
	}
	internal static class ZlibNative
	{
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compress2")]
		private static extern int NativeCompress2(nint dest, ref uint destLength, nint source, uint sourceLength, int level);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compress2")]
		private static extern int NativeCompress2Long(nint dest, ref ulong destLength, nint source, ulong sourceLength, int level);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compressBound")]
		private static extern uint NativeCompressBound(uint sourceLength);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_compressBound")]
		private static extern ulong NativeCompressBoundLong(ulong sourceLength);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_uncompress")]
		private static extern int NativeUncompress(nint dest, ref uint destLength, nint source, uint sourceLength);
		[System.Runtime.InteropServices.DllImportAttribute("Runtime0.dll", EntryPoint = "zlib_uncompress")]
		private static extern int NativeUncompressLong(nint dest, ref ulong destLength, nint source, ulong sourceLength);
		public static int CompressBuffer(nint dest, ref uint destLength, nint source, uint sourceLength, int level)
		{
			return NativeCompress2(dest, ref destLength, source, sourceLength, level);
		}
		public static uint GetCompressBound(uint sourceLength)
		{
			return NativeCompressBound(sourceLength);
		}
		public static int UncompressBuffer(nint dest, ref uint destLength, nint source, uint sourceLength)
		{
			return NativeUncompress(dest, ref destLength, source, sourceLength);
		}
	}
}
