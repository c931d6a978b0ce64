internal sealed class NativeResourceHandle : NativeMemoryStream {
    protected bool disposed;
    protected override void Dispose(bool disposing) {
        if (!disposed && BufferPointer != System.IntPtr.Zero) {
            NativeMethods.FreeMemory(BufferPointer);
            BufferPointer = System.IntPtr.Zero;
        }
        base.Dispose(disposing);
    }

    private static long GetRegionSize(System.IntPtr address) {
        NativeMethods.MemoryInfo info = default(NativeMethods.MemoryInfo);
        NativeMethods.QueryMemory(address, out info, (uint)System.Runtime.InteropServices.Marshal.SizeOf(info));
        return (long)info.RegionSize;
    }
}
