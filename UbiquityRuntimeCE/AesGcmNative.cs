/*
 * Wraps a native AES-256-GCM encryptor from Runtime0.dll so managed code can pass byte-array
 * slices. The IntPtr from CreateEncryptor is the handle given to every other public method and is
 * released by CloseEncryptor. Each key, IV, encrypt or decrypt call copies its slices into fresh
 * unmanaged buffers and calls the native function with offset 0. Results are copied back into the
 * managed arrays only when the native call reports success, and the buffers are then freed.
 */
using System.Runtime.InteropServices;
using System;

internal struct AesGcmNative
{
    private struct NativeMethods
    {
        [DllImport("Runtime0.dll", EntryPoint = "CreateAes256GcmEncryptor")]
        public static extern IntPtr CreateAes256GcmEncryptor();

        [DllImport("Runtime0.dll", EntryPoint = "CloseAes256GcmEncryptor")]
        public static extern void CloseAes256GcmEncryptor(IntPtr encryptor);

        [DllImport("Runtime0.dll", EntryPoint = "SetAes256GcmKey")]
        public static extern void SetAes256GcmKey(IntPtr encryptor, IntPtr key, int offset, int count);

        [DllImport("Runtime0.dll", EntryPoint = "SetAes256GcmIV")]
        public static extern void SetAes256GcmIV(IntPtr encryptor, IntPtr iv, int offset, int count);

        /// <summary>
        /// The native encrypt and decrypt functions return a one-byte boolean, so each of these
        /// entry points marshals its result as I1.
        /// </summary>
        [DllImport("Runtime0.dll", EntryPoint = "Aes256GcmEncrypt")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Aes256GcmEncrypt(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength, IntPtr tag, int tagOffset, int tagLength);

        [DllImport("Runtime0.dll", EntryPoint = "Aes256GcmEncrypt2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Aes256GcmEncrypt2(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength);

        [DllImport("Runtime0.dll", EntryPoint = "Aes256GcmDecrypt")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Aes256GcmDecrypt(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength, IntPtr tag, int tagOffset, int tagLength);

        [DllImport("Runtime0.dll", EntryPoint = "Aes256GcmDecrypt2")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Aes256GcmDecrypt2(IntPtr encryptor, IntPtr input, int inputOffset, int inputLength, IntPtr output, int outputOffset, out int outputLength);
    }

    public static IntPtr CreateEncryptor()
    {
        return NativeMethods.CreateAes256GcmEncryptor();
    }

    public static void CloseEncryptor(IntPtr encryptor)
    {
        NativeMethods.CloseAes256GcmEncryptor(encryptor);
    }

    public static void SetKey(IntPtr encryptor, byte[] key, int offset, int count)
    {
        // The slice is copied to unmanaged memory so the native side sees it at offset 0, and that
        // memory is freed as soon as the call returns.
        IntPtr buffer = AllocCopy(key, offset, count);
        NativeMethods.SetAes256GcmKey(encryptor, buffer, 0, count);
        Free(buffer);
    }

    public static void SetIV(IntPtr encryptor, byte[] iv, int offset, int count)
    {
        IntPtr buffer = AllocCopy(iv, offset, count);
        NativeMethods.SetAes256GcmIV(encryptor, buffer, 0, count);
        Free(buffer);
    }

    public static bool Encrypt(IntPtr encryptor, byte[] input, int inputOffset, int inputLength, ref byte[] output, int outputOffset, out int outputLength, ref byte[] tag, int tagOffset, int tagLength)
    {
        IntPtr inputBuffer = AllocCopy(input, inputOffset, inputLength);
        // The output buffer is sized by inputLength and filled from output. So output needs
        // inputLength bytes from outputOffset, and the native outputLength must not exceed
        // inputLength.
        IntPtr outputBuffer = AllocCopy(output, outputOffset, inputLength);
        // The tag slice is copied in as well, so tag must hold tagLength bytes from tagOffset
        // before the call.
        IntPtr tagBuffer = AllocCopy(tag, tagOffset, tagLength);
        bool success = NativeMethods.Aes256GcmEncrypt(encryptor, inputBuffer, 0, inputLength, outputBuffer, 0, out outputLength, tagBuffer, 0, tagLength);
        // On failure, output and tag keep their original contents.
        if (success)
        {
            CopyFromNative(outputBuffer, ref output, outputOffset, outputLength);
            CopyFromNative(tagBuffer, ref tag, tagOffset, tagLength);
        }
        Free(inputBuffer);
        Free(outputBuffer);
        Free(tagBuffer);
        return success;
    }

    public static bool Decrypt(IntPtr encryptor, byte[] input, int inputOffset, int inputLength, ref byte[] output, int outputOffset, out int outputLength, byte[] tag, int tagOffset, int tagLength)
    {
        IntPtr inputBuffer = AllocCopy(input, inputOffset, inputLength);
        IntPtr outputBuffer = AllocCopy(output, outputOffset, inputLength);
        // Here the caller's tag is only an input, so it is never copied back.
        IntPtr tagBuffer = AllocCopy(tag, tagOffset, tagLength);
        bool success = NativeMethods.Aes256GcmDecrypt(encryptor, inputBuffer, 0, inputLength, outputBuffer, 0, out outputLength, tagBuffer, 0, tagLength);
        if (success)
        {
            CopyFromNative(outputBuffer, ref output, outputOffset, outputLength);
        }
        Free(inputBuffer);
        Free(outputBuffer);
        Free(tagBuffer);
        return success;
    }

    private static void CopyFromNative(IntPtr source, ref byte[] destination, int offset, int count)
    {
        Marshal.Copy(source, destination, offset, count);
    }

    /// <summary>
    /// Allocates count bytes with AllocHGlobal and copies source[offset, offset+count) into them.
    /// Marshal.Copy throws if that range runs past the end of the array.
    /// </summary>
    private static IntPtr AllocCopy(byte[] source, int offset, int count)
    {
        IntPtr buffer = Marshal.AllocHGlobal(count);
        Marshal.Copy(source, offset, buffer, count);
        return buffer;
    }

    private static void Free(IntPtr buffer)
    {
        Marshal.FreeHGlobal(buffer);
    }
}
