internal sealed class NativeResourceHandle : NativeMemoryStream {
    protected bool disposed;
    protected override void Dispose(bool disposing) {
        if (!disposed && BufferPointer != System.IntPtr.Zero) {
            NativeMethods2.FreeMemory(BufferPointer);
            BufferPointer = System.IntPtr.Zero;
        }
        base.Dispose(disposing);
    }

    private static long GetRegionSize(System.IntPtr address) {
        NativeMethods2.MemoryInfo info = default(NativeMethods2.MemoryInfo);
        NativeMethods2.QueryMemory(address, out info, (uint)System.Runtime.InteropServices.Marshal.SizeOf(info));
        return (long)info.RegionSize;
    }
}
