using System;
using System.Runtime.InteropServices;
using RemoteHostRuntime.Resources;

internal sealed class StructConverter
{
    // Converts a blob to a structure
    public static T FromBytes<T>(Byte[] blob) where T : struct
    {
        int length = Marshal.SizeOf(typeof(T));
        IntPtr ptr = Marshal.AllocHGlobal(length);
        try
        {
            Marshal.Copy(blob, 0, ptr, length);
            return (T)Marshal.PtrToStructure(ptr, typeof(T));
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    // Converts a blob to a structure at a specific offset
    public static T FromBytesAt<T>(Byte[] blob, Int32 offset) where T : struct
    {
        int length = Marshal.SizeOf(typeof(T));
        IntPtr ptr = Marshal.AllocHGlobal(length);
        try
        {
            Marshal.Copy(blob, offset, ptr, length);
            return (T)Marshal.PtrToStructure(ptr, typeof(T));
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
    }

    // Converts a typed structure to a blob
    public static Byte[] ToBytes<T>(T val) where T : struct
    {
        int length = Marshal.SizeOf(typeof(T));
        Byte[] blob = new Byte[length];
        IntPtr ptr = Marshal.AllocHGlobal(length);
        Marshal.StructureToPtr(val, ptr, false);
        Marshal.Copy(ptr, blob, 0, length);
        Marshal.FreeHGlobal(ptr);
        return blob;
    }
}
