/*
 * Wraps the Aes256Cbc functions exported by the native Runtime0.dll. A caller creates an encryptor
 * handle, sets its key and IV, runs Encrypt or Decrypt as often as needed, and finally releases
 * the handle with ReleaseEncryptor. Each call copies the managed byte range into newly allocated
 * unmanaged memory and passes that block to the native function. Any result is copied back into
 * the caller's array at the given offset, and the unmanaged blocks are then freed.
 */
using System;
using System.Runtime.InteropServices;

internal struct NativeAesCipher
{
	private struct NativeAesMethods
	{
		[DllImport("Runtime0.dll", EntryPoint = "CreateAes256CbcEncryptor")]
		public static extern IntPtr CreateAes256CbcEncryptor();

		[DllImport("Runtime0.dll", EntryPoint = "CloseAes256CbcEncryptor")]
		public static extern void CloseAes256CbcEncryptor(IntPtr encryptor);

		[DllImport("Runtime0.dll", EntryPoint = "SetAes256CbcKey")]
		public static extern void SetAes256CbcKey(IntPtr encryptor, IntPtr key, int offset, int length);

		[DllImport("Runtime0.dll", EntryPoint = "SetAes256CbcIV")]
		public static extern void SetAes256CbcIV(IntPtr encryptor, IntPtr iv, int offset, int length);

		[DllImport("Runtime0.dll", EntryPoint = "Aes256CbcEncrypt")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool Aes256CbcEncrypt(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength);

		[DllImport("Runtime0.dll", EntryPoint = "Aes256CbcDecrypt")]
		[return: MarshalAs(UnmanagedType.I1)]
		public static extern bool Aes256CbcDecrypt(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength);
	}

	public static IntPtr CreateEncryptor()
	{
		return NativeAesCipher.NativeAesMethods.CreateAes256CbcEncryptor();
	}

	public static void ReleaseEncryptor(IntPtr encryptor)
	{
		NativeAesCipher.NativeAesMethods.CloseAes256CbcEncryptor(encryptor);
	}

	/// <summary>
	/// The temporary copy of the key is freed as soon as the native call returns, so the native
	/// side must not keep that pointer. SetIv follows the same rule.
	/// </summary>
	public static void SetKey(IntPtr encryptor, byte[] key, int offset, int length)
	{
		IntPtr native = NativeAesCipher.CopyInRange(key, offset, length);
		NativeAesCipher.NativeAesMethods.SetAes256CbcKey(encryptor, native, 0, length);
		NativeAesCipher.Free(native);
	}

	public static void SetIv(IntPtr encryptor, byte[] iv, int offset, int length)
	{
		IntPtr native = NativeAesCipher.CopyInRange(iv, offset, length);
		NativeAesCipher.NativeAesMethods.SetAes256CbcIV(encryptor, native, 0, length);
		NativeAesCipher.Free(native);
	}

	public static bool Encrypt(IntPtr encryptor, byte[] input, int inputOffset, int inputLength, ref byte[] output, int outputOffset, out int outputLength)
	{
		IntPtr nativeInput = NativeAesCipher.CopyInRange(input, inputOffset, inputLength);
		// Rounds up to the next multiple of 16, and adds a whole block when the length is already
		// aligned. For example, 20 bytes become 32 and 32 bytes become 48.
		int paddedLength = inputLength + (16 - inputLength % 16);
		IntPtr nativeOutput = NativeAesCipher.Allocate(paddedLength);
		try
		{
			bool success = NativeAesCipher.NativeAesMethods.Aes256CbcEncrypt(encryptor, nativeInput, 0, inputLength, nativeOutput, 0, out outputLength);
			if (success)
			{
				// The native length must match this exactly, or an exception is thrown instead of
				// copying. output needs room for outputLength bytes starting at outputOffset, or
				// Marshal.Copy throws.
				if (paddedLength != outputLength)
				{
					throw new Exception(StringResources.GetResourceString(-1190932114));
				}
				NativeAesCipher.CopyOutAt(nativeOutput, ref output, outputOffset, outputLength);
			}
			return success;
		}
		finally
		{
			// Runs even when the native call or the length check throws, so both unmanaged blocks
			// are released.
			NativeAesCipher.Free(nativeInput);
			NativeAesCipher.Free(nativeOutput);
		}
	}

	public static bool Decrypt(IntPtr encryptor, byte[] input, int inputOffset, int inputLength, ref byte[] output, int outputOffset, out int outputLength)
	{
		IntPtr nativeInput = NativeAesCipher.CopyInRange(input, inputOffset, inputLength);
		// The output block is only inputLength bytes, so any native result longer than that is
		// rejected by the check below.
		IntPtr nativeOutput = NativeAesCipher.Allocate(inputLength);
		try
		{
			bool success = NativeAesCipher.NativeAesMethods.Aes256CbcDecrypt(encryptor, nativeInput, 0, inputLength, nativeOutput, 0, out outputLength);
			if (success)
			{
				if (outputLength > inputLength)
				{
					throw new Exception(StringResources.GetResourceString(-1190932149));
				}
				NativeAesCipher.CopyOutAt(nativeOutput, ref output, outputOffset, outputLength);
			}
			return success;
		}
		finally
		{
			NativeAesCipher.Free(nativeInput);
			NativeAesCipher.Free(nativeOutput);
		}
	}

	/// <summary>
	/// Memory from AllocHGlobal must be released through Free.
	/// </summary>
	private static IntPtr Allocate(int size)
	{
		return Marshal.AllocHGlobal(size);
	}

	private static void CopyOut(IntPtr source, ref byte[] destination, int length)
	{
		Marshal.Copy(source, destination, 0, length);
	}

	private static void CopyOutAt(IntPtr source, ref byte[] destination, int offset, int length)
	{
		Marshal.Copy(source, destination, offset, length);
	}

	private static IntPtr CopyIn(byte[] source, int length)
	{
		IntPtr intPtr = Marshal.AllocHGlobal(length);
		Marshal.Copy(source, 0, intPtr, length);
		return intPtr;
	}

	private static IntPtr CopyInRange(byte[] source, int offset, int length)
	{
		IntPtr intPtr = Marshal.AllocHGlobal(length);
		Marshal.Copy(source, offset, intPtr, length);
		return intPtr;
	}

	private static void Free(IntPtr memory)
	{
		Marshal.FreeHGlobal(memory);
	}
}
