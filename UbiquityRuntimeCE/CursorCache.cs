/*
 * Loads a system cursor for each id in cursorIds into the parallel handles array on construction.
 * It then maps a cursor handle back to its index in that array.
 */
using System.Runtime.InteropServices;
using System;

internal sealed class CursorCache : IIndexLookup
{
    private static IntPtr[] handles;

    private static int[] cursorIds;

    public int IndexOfHandle(IntPtr handle)
    {
        // A zero handle, or one not found, yields 0, the same result as a match in the first slot.
        int result = 0;
        for (int i = 0; i < cursorIds.Length; i++)
        {
            if (handles[i] == handle && handles[i] != IntPtr.Zero)
            {
                result = i;
                break;
            }
        }
        return result;
    }

    int IIndexLookup.Lookup(IntPtr handle)
    {
        return IndexOfHandle(handle);
    }

    /// <summary>
    /// Lookup by name is not supported and always throws.
    /// </summary>
    public int Lookup(string name)
    {
        throw new NotSupportedException();
    }

    [DllImport("coredll.dll", EntryPoint = "LoadCursor")]
    private static extern IntPtr LoadCursor(IntPtr instance, int cursorId);

    public CursorCache()
    {
        for (int i = 0; i < cursorIds.Length; i++)
        {
            ref IntPtr handle = ref handles[i];
            handle = LoadCursor(IntPtr.Zero, cursorIds[i]);
        }
    }
}
