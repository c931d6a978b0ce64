/*
 * Thin static wrappers over the SSL stream exports of the native Runtime0.dll. Each integer status
 * becomes a CertificateErrorCode, and byte data is moved across the managed and native boundary.
 * CreateStream returns an opaque context pointer that every per-stream method then takes, up to
 * CloseStream; SetTrustStore and GetErrorMessage need no context. Outgoing and received bytes are
 * copied into temporary unmanaged blocks that are freed as soon as the native call returns.
 * Buffers the native side hands back are copied into new managed arrays.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps the native SSL stream of the runtime library.
/// </summary>
internal struct SslNativeWrapper
{
    public static CertificateErrorCode SetTrustStore(string trustStoreFile)
    {
        // The path is passed as a UTF-16 string, per CharSet.Unicode.
        return (CertificateErrorCode)NativeMethods.SSLStreamSetTrustStore(trustStoreFile);
    }

    public static IntPtr CreateStream()
    {
        return NativeMethods.SSLStreamCreate();
    }

    public static CertificateErrorCode CloseStream(IntPtr context)
    {
        return (CertificateErrorCode)NativeMethods.SSLStreamClose(context);
    }

    /// <summary>
    /// The host name is passed as a UTF-16 string.
    /// </summary>
    public static CertificateErrorCode StartHandshake(IntPtr context, string hostName)
    {
        return (CertificateErrorCode)NativeMethods.SSLStreamStartHandshake(context, hostName);
    }

    public static CertificateErrorCode ContinueHandshake(IntPtr context)
    {
        return (CertificateErrorCode)NativeMethods.SSLStreamContinueHandshake(context);
    }

    /// <summary>
    /// Reads the native result struct through the returned pointer and copies its fields into a
    /// ConnectionInfo. CipherStrength becomes the key size. The pointer is only read here, not
    /// freed.
    /// </summary>
    public static TlsSocketStream.ConnectionInfo GetHandshakeResult(IntPtr context)
    {
        IntPtr resultPtr = NativeMethods.SSLStreamGetHandshakeResult(context);
        NativeMethods.HandshakeResultNative native = (NativeMethods.HandshakeResultNative)Marshal.PtrToStructure(resultPtr, typeof(NativeMethods.HandshakeResultNative));
        TlsSocketStream.ConnectionInfo info = new TlsSocketStream.ConnectionInfo();
        info.SetStatus((CertificateErrorCode)native.Status);
        info.SetProtocol(native.ProtocolName);
        info.SetCipher(native.CipherName);
        info.SetKeySize(native.CipherStrength);
        info.SetHash(native.HashName);
        info.SetKeyExchange(native.KeyExchangeName);
        info.SetCertificate(native.CertificateName);
        return info;
    }

    /// <summary>
    /// Copies length bytes starting at offset into a temporary unmanaged block, passes it on and
    /// frees it right away, so the native side must be done with the data by the time the call
    /// returns. offset+length must lie within data, or Marshal.Copy throws.
    /// </summary>
    public static CertificateErrorCode WriteData(IntPtr context, byte[] data, int offset, int length)
    {
        IntPtr dataPtr = CopyToNative(data, offset, length);
        int result = NativeMethods.SSLStreamWrite(context, dataPtr, (uint)length);
        FreeNative(dataPtr);
        return (CertificateErrorCode)result;
    }

    public static CertificateErrorCode ContinueWrite(IntPtr context)
    {
        return (CertificateErrorCode)NativeMethods.SSLStreamContinueWrite(context);
    }

    /// <summary>
    /// The native call returns a pointer and a length. With length 0, Data stays null; otherwise
    /// the bytes are copied into a new array. This method doesn't release the native buffer.
    /// </summary>
    public static DataResult GetEncryptedData(IntPtr context)
    {
        DataResult result = new DataResult();
        IntPtr dataPtr;
        uint dataLength;
        result.Status = (CertificateErrorCode)NativeMethods.SSLStreamGetEncryptedDataToSend(context, out dataPtr, out dataLength);
        if (dataLength > 0)
            result.Data = CopyFromNative(dataPtr, (int)dataLength);
        return result;
    }

    /// <summary>
    /// Uses the same copy-and-free pattern as WriteData, here for encrypted bytes received from the
    /// peer.
    /// </summary>
    public static CertificateErrorCode FlushReadData(IntPtr context, byte[] data, int offset, int length)
    {
        IntPtr dataPtr = CopyToNative(data, offset, length);
        int result = NativeMethods.SSLStreamFlushRead(context, dataPtr, (uint)length);
        FreeNative(dataPtr);
        return (CertificateErrorCode)result;
    }

    public static DataResult GetDecryptedData(IntPtr context)
    {
        DataResult result = new DataResult();
        IntPtr dataPtr;
        uint dataLength;
        result.Status = (CertificateErrorCode)NativeMethods.SSLStreamGetDecryptedData(context, out dataPtr, out dataLength);
        if (dataLength > 0)
            result.Data = CopyFromNative(dataPtr, (int)dataLength);
        return result;
    }

    /// <summary>
    /// Reads the native message as a null-terminated UTF-16 string.
    /// </summary>
    public static string GetErrorMessage(IntPtr errorCode)
    {
        IntPtr message = NativeMethods.SSLStreamGetErrorString(errorCode);
        return Marshal.PtrToStringUni(message);
    }

    /// <summary>
    /// Copies unmanaged memory to a managed array.
    /// </summary>
    private static byte[] CopyFromNative(IntPtr source, int length)
    {
        byte[] data = new byte[length];
        Marshal.Copy(source, data, 0, length);
        return data;
    }

    /// <summary>
    /// Copies part of a managed array to newly allocated unmanaged memory.
    /// </summary>
    private static IntPtr CopyToNative(byte[] data, int offset, int length)
    {
        // The caller must hand the returned pointer to FreeNative once the native call is over.
        IntPtr pointer = Marshal.AllocHGlobal(length);
        Marshal.Copy(data, offset, pointer, length);
        return pointer;
    }

    /// <summary>
    /// Frees unmanaged memory allocated by CopyToNative.
    /// </summary>
    private static void FreeNative(IntPtr pointer)
    {
        Marshal.FreeHGlobal(pointer);
    }

    /// <summary>
    /// Holds the status plus the copied bytes. Data is null when nothing was returned.
    /// </summary>
    internal struct DataResult
    {
        public CertificateErrorCode Status;
        public byte[] Data;
    }

    /// <summary>
    /// The Runtime0.dll entry points. Strings declared with CharSet.Unicode marshal as UTF-16, and
    /// the int returns are the status codes the wrappers cast.
    /// </summary>
    private struct NativeMethods
    {
        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamSetTrustStore", CharSet = CharSet.Unicode)]
        public static extern int SSLStreamSetTrustStore(string trustStoreFile);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamCreate", CharSet = CharSet.Unicode)]
        public static extern IntPtr SSLStreamCreate();

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamClose")]
        public static extern int SSLStreamClose(IntPtr context);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamStartHandshake", CharSet = CharSet.Unicode)]
        public static extern int SSLStreamStartHandshake(IntPtr context, string hostName);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamContinueHandshake")]
        public static extern int SSLStreamContinueHandshake(IntPtr context);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamGetHandshakeResult")]
        public static extern IntPtr SSLStreamGetHandshakeResult(IntPtr context);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamWrite")]
        public static extern int SSLStreamWrite(IntPtr context, IntPtr data, uint dataLength);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamContinueWrite")]
        public static extern int SSLStreamContinueWrite(IntPtr context);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamGetEncryptedDataToSend")]
        public static extern int SSLStreamGetEncryptedDataToSend(IntPtr context, out IntPtr encryptedData, out uint encryptedDataLength);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamFlushRead")]
        public static extern int SSLStreamFlushRead(IntPtr context, IntPtr encryptedData, uint encryptedDataLength);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamGetDecryptedData")]
        public static extern int SSLStreamGetDecryptedData(IntPtr context, out IntPtr decryptedData, out uint decryptedDataLength);

        [DllImport("Runtime0.dll", EntryPoint = "SSLStreamGetErrorString")]
        public static extern IntPtr SSLStreamGetErrorString(IntPtr errorCode);

        internal struct NativeBuffer
        {
            public IntPtr Pointer;
            public uint Length;
            public int Flags;
        }

        /// <summary>
        /// The sequential layout must match the native struct field for field, including fields
        /// GetHandshakeResult doesn't copy. String fields arrive as pointers to UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct HandshakeResultNative
        {
            public int Status;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string ProtocolName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string CipherName;
            public int CipherStrength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string HashName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string HashStrength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string KeyExchangeName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string KeyExchangeStrength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string CertificateName;
        }
    }
}
