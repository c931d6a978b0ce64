// Stand-in for the Windows CE coredll/toolhelp calls that ProcessCpuMonitor uses (process, thread and heap
// snapshots, thread times, process permissions). On this machine the snapshots are read from /proc.
using System;
using System.Collections.Generic;
using System.IO;

// A source of samples of the device's processes (ProcessCpuMonitor) and of the value AdaptiveThrottle watches.
internal abstract class SampleSource
{
    public abstract List<ProcessSample> GetSnapshot();
    public abstract string GetProcessName(int index);
    public abstract void Reset();

    // Total CPU share of all processes in the last interval, 0..1 per core.
    public double GetCurrentValue()
    {
        double total = 0;
        foreach (ProcessSample entry in GetSnapshot())
        {
            total += entry.CpuShare / 10000d;
        }
        return total;
    }
}

// One process of a snapshot: its CPU share x 10000, its id, its CPU time and its name.
internal sealed class ProcessSample
{
    public int CpuShare;
    public int ProcessId;
    public int CpuTime;
    public string Name;
}

internal abstract partial class NativeMethods : SampleSource
{
    public struct ProcessEntryData
    {
        public uint dwSize;
        public uint th32ProcessID;
        public string szExeFile;
    }

    public struct ThreadEntryData
    {
        public uint dwSize;
        public uint th32ThreadID;
        public uint th32OwnerProcessID;
    }

    public struct ThreadSnapshotInfo
    {
        public uint dwSize;
        public uint th32ProcessID;
        public uint th32HeapID;
    }

    public struct ThreadTimesData
    {
        public uint dwSize;
        public uint dwBlockSize;
    }

    private sealed class Snapshot
    {
        public List<uint[]> Items = new List<uint[]>();
        public List<string> Names = new List<string>();
        public int Position;
    }

    private static readonly Dictionary<long, Snapshot> snapshots = new Dictionary<long, Snapshot>();
    private static long nextHandle = 1;
    private static uint permissions = 1;
    private static readonly Dictionary<uint, uint> threadOwners = new Dictionary<uint, uint>();

    public static uint GetProcPermissions() { return permissions; }

    public static uint SetProcPermissions(uint value)
    {
        uint old = permissions;
        permissions = value;
        return old;
    }

    // flags 2: processes, 4: threads, 1: the heap of processId.
    public static IntPtr CreateToolhelp32Snapshot(uint flags, uint processId)
    {
        Snapshot snapshot = new Snapshot();
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            uint pid;
            if (!uint.TryParse(Path.GetFileName(dir), out pid))
            {
                continue;
            }
            try
            {
                if (flags == 2)
                {
                    snapshot.Items.Add(new uint[] { pid });
                    snapshot.Names.Add(File.ReadAllText(Path.Combine(dir, "comm")).Trim());
                }
                else if (flags == 4)
                {
                    foreach (string task in Directory.GetDirectories(Path.Combine(dir, "task")))
                    {
                        uint tid = uint.Parse(Path.GetFileName(task));
                        snapshot.Items.Add(new uint[] { tid, pid });
                        lock (threadOwners)
                        {
                            threadOwners[tid] = pid;
                        }
                    }
                }
                else if (flags == 1 && pid == processId)
                {
                    // one heap: the resident memory of the process, in bytes
                    string[] statm = File.ReadAllText(Path.Combine(dir, "statm")).Split(' ');
                    snapshot.Items.Add(new uint[] { pid, 1, (uint)(ulong.Parse(statm[1]) * 4096 & 0x7fffffff) });
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        lock (snapshots)
        {
            long handle = nextHandle++;
            snapshots[handle] = snapshot;
            return new IntPtr(handle);
        }
    }

    public static bool CloseToolhelp32Snapshot(IntPtr handle)
    {
        lock (snapshots)
        {
            return snapshots.Remove(handle.ToInt64());
        }
    }

    private static Snapshot Get(IntPtr handle)
    {
        lock (snapshots)
        {
            Snapshot snapshot;
            snapshots.TryGetValue(handle.ToInt64(), out snapshot);
            return snapshot;
        }
    }

    // The row of a snapshot that a First (from the start) or Next call reads, or -1 at its end.
    private static int Row(Snapshot snapshot, bool first)
    {
        if (snapshot == null) return -1;
        if (first) snapshot.Position = 0;
        return snapshot.Position < snapshot.Items.Count ? snapshot.Position++ : -1;
    }

    public static uint Process32First(IntPtr handle, ref ProcessEntryData entry) { return Process32(handle, ref entry, true); }
    public static uint Process32Next(IntPtr handle, ref ProcessEntryData entry) { return Process32(handle, ref entry, false); }

    private static uint Process32(IntPtr handle, ref ProcessEntryData entry, bool first)
    {
        Snapshot snapshot = Get(handle);
        int row = Row(snapshot, first);
        if (row < 0) return 0;
        entry.th32ProcessID = snapshot.Items[row][0];
        entry.szExeFile = snapshot.Names[row];
        return 1;
    }

    public static uint Thread32First(IntPtr handle, ref ThreadEntryData entry) { return Thread32(handle, ref entry, true); }
    public static uint Thread32Next(IntPtr handle, ref ThreadEntryData entry) { return Thread32(handle, ref entry, false); }

    private static uint Thread32(IntPtr handle, ref ThreadEntryData entry, bool first)
    {
        Snapshot snapshot = Get(handle);
        int row = Row(snapshot, first);
        if (row < 0) return 0;
        entry.th32ThreadID = snapshot.Items[row][0];
        entry.th32OwnerProcessID = snapshot.Items[row][1];
        return 1;
    }

    public static int Heap32ListFirst(IntPtr handle, ref ThreadSnapshotInfo info) { return Heap32List(handle, ref info, true); }
    public static int Heap32ListNext(IntPtr handle, ref ThreadSnapshotInfo info) { return Heap32List(handle, ref info, false); }

    private static int Heap32List(IntPtr handle, ref ThreadSnapshotInfo info, bool first)
    {
        Snapshot snapshot = Get(handle);
        int row = Row(snapshot, first);
        if (row < 0) return 0;
        info.th32ProcessID = snapshot.Items[row][0];
        info.th32HeapID = snapshot.Items[row][1];
        return 1;
    }

    public static bool Heap32First(IntPtr handle, ref ThreadTimesData block, uint processId, uint heapId)
    {
        Snapshot snapshot = Get(handle);
        if (snapshot == null) return false;
        foreach (uint[] item in snapshot.Items)
        {
            if (item[0] == processId && item[1] == heapId)
            {
                block.dwBlockSize = item[2];
                return true;
            }
        }
        return false;
    }

    public static bool Heap32Next(IntPtr handle, ref ThreadTimesData block)
    {
        return false;
    }

    // Times in 100 ns units from /proc/<pid>/task/<tid>/stat (utime, stime in clock ticks of 10 ms).
    public static bool GetThreadTimes(uint threadId, out long creationTime, out long exitTime, out long userTime, out long kernelTime)
    {
        creationTime = exitTime = userTime = kernelTime = 0;
        uint pid;
        lock (threadOwners)
        {
            if (!threadOwners.TryGetValue(threadId, out pid)) return false;
        }
        try
        {
            string stat = File.ReadAllText("/proc/" + pid + "/task/" + threadId + "/stat");
            string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
            userTime = long.Parse(fields[11]) * 100000;
            kernelTime = long.Parse(fields[12]) * 100000;
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }
}
