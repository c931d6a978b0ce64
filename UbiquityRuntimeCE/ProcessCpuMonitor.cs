/*
 * Samples each process's CPU share by walking process and thread snapshots and comparing each
 * thread's kernel plus user time with the previous sample. GetSnapshot, GetProcessName and Reset
 * all lock syncObject, which guards the two hash tables they share with getCounts. getCounts
 * refreshes the process table first, which zeroes every process share, and then the thread table,
 * which adds each thread's share to its owning process, so the two must run in that order.
 * Construction and Reset only record a start tick, and the tables fill on the next GetSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;

/// <summary>
/// プロセスごとのCPU使用率を監視します。
/// </summary>
internal sealed class ProcessCpuMonitor : NativeMethods
{
    /// <summary>
    /// Tick count of the last completed sample. The elapsed time for the next sample is measured
    /// from it.
    /// </summary>
    int getCountsTickCount;
    /// <summary>
    /// When true, the next getCounts call only records the tick count and does not sample.
    /// </summary>
    bool getCountsInit;
    /// <summary>
    /// Keyed by the boxed uint process id, so lookups must use uint keys; a boxed int never
    /// matches.
    /// </summary>
    Hashtable processInfo; //ProcessEntry
    Hashtable threadInfo; //ThreadEntry
    object syncObject;

    /// <summary>
    /// ProcessCpuMonitorクラスのインスタンスを初期化します。
    /// </summary>
    public ProcessCpuMonitor()
    {
        syncObject = new object();
        getCountsInit = true;
        processInfo = new Hashtable();
        threadInfo = new Hashtable();
        getCounts();
    }

    /// <summary>
    /// プロセスの情報を取得します。
    /// </summary>
    public override List<ProcessSample> GetSnapshot()
    {
        lock (syncObject)
        {
            getCounts();
            List<ProcessSample> result = new List<ProcessSample>();
            foreach (ProcessEntry info in processInfo.Values)
            {
                ProcessSample entry = new ProcessSample();
                // The share is a fraction of elapsed time scaled by 10000, so 0.25 becomes 2500.
                // The cast truncates any remainder.
                entry.CpuShare = (int)(info.cpuPercent * 10000d);
                entry.ProcessId = (int)info.ProcessId;
                // cpuTime holds the heap block total that updateProcessTable gets from
                // sumBlockSizes.
                entry.CpuTime = (int)info.cpuTime;
                entry.Name = info.ProcessName;
                result.Add(entry);
            }
            return result;
        }
    }

    /// <summary>
    /// プロセスIDに対するプロセス名を取得します。
    /// </summary>
    /// <param name="index">プロセスID</param>
    public override string GetProcessName(int index)
    {
        lock (syncObject)
        {
            // The cast is needed because the keys are boxed uint. A negative id becomes a large
            // uint that is not found, which gives an empty string.
            if (processInfo.ContainsKey((uint)index))
            {
                ProcessEntry info = (ProcessEntry)processInfo[(uint)index];
                return info.ProcessName;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 情報を初期化します。
    /// </summary>
    public override void Reset()
    {
        lock (syncObject)
        {
            // Clearing both tables and re-arming getCountsInit makes the getCounts call below only
            // record a fresh start tick. This discards every baseline.
            getCountsInit = true;
            processInfo.Clear();
            threadInfo.Clear();
            getCounts();
        }
    }

    /// <summary>
    /// 前回からの経過時間をもとに使用率を計算します。
    /// </summary>
    private void getCounts()
    {
        int nowTickCount = Environment.TickCount;
        if (getCountsInit)
        {
            //前回処理時刻を保持
            getCountsInit = false;
            getCountsTickCount = nowTickCount;
        }
        else
        {
            // Plain int subtraction stays correct when TickCount wraps, because the difference
            // wraps too.
            int subTickCount = nowTickCount - getCountsTickCount;
            // A call within the same millisecond samples nothing and keeps the old timestamp. The
            // previous shares are returned, and the division in updateThreadTable never sees zero.
            if (subTickCount < 1)
                return;

            // The current permissions are saved so that finally can restore them even if a table
            // update throws.
            uint oldPermissions = NativeMethods.GetProcPermissions();
            try
            {
                //すべてのプロセスへのアクセスを許可
                NativeMethods.SetProcPermissions(uint.MaxValue);
                updateProcessTable();
                updateThreadTable(subTickCount);
                // Updated only after both tables succeed. After an exception, the next call
                // measures from the older tick.
                getCountsTickCount = nowTickCount;
            }
            finally
            {
                NativeMethods.SetProcPermissions(oldPermissions);
            }
        }
    }

    /// <summary>
    /// 実行中のプロセスの一覧を更新します。
    /// </summary>
    private void updateProcessTable()
    {
        IntPtr snapshot = IntPtr.Zero;
        ProcessEntry tempProcessInfo;

        try
        {
            snapshot = NativeMethods.CreateToolhelp32Snapshot(2, 0);

            // Works as mark-and-sweep: every entry is unmarked here, re-marked when the snapshot
            // lists it, and entries still unmarked are removed below.
            foreach (ProcessEntry info in processInfo.Values)
            {
                info.seen = false;
            }

            NativeMethods.ProcessEntryData entry = new NativeMethods.ProcessEntryData();
            // dwSize must hold the structure size before the first walk call.
            entry.dwSize = (uint)Marshal.SizeOf(typeof(NativeMethods.ProcessEntryData));

            uint returnValue = NativeMethods.Process32First(snapshot, ref entry);
            // A return value of 1 means an entry was filled in; any other value ends the walk.
            while (returnValue == 1)
            {
                // A known id keeps the name stored when it was first seen. Only new ids take
                // szExeFile.
                if (processInfo.ContainsKey(entry.th32ProcessID))
                {
                    tempProcessInfo = (ProcessEntry)processInfo[entry.th32ProcessID];
                    tempProcessInfo.seen = true;
                }
                else
                {
                    tempProcessInfo = new ProcessEntry();
                    tempProcessInfo.seen = true;
                    tempProcessInfo.isNew = true;
                    tempProcessInfo.ProcessId = entry.th32ProcessID;
                    tempProcessInfo.ProcessName = entry.szExeFile;
                    processInfo[entry.th32ProcessID] = tempProcessInfo;
                }
                returnValue = NativeMethods.Process32Next(snapshot, ref entry);
            }

            // Iterating a clone lets entries be removed from processInfo without breaking the
            // enumerator.
            Hashtable list = (Hashtable)processInfo.Clone();
            foreach (uint key in list.Keys)
            {
                tempProcessInfo = (ProcessEntry)list[key];
                if (!tempProcessInfo.seen)
                {
                    processInfo.Remove(key);
                }
            }

            foreach (ProcessEntry info in processInfo.Values)
            {
                // Zeroed here so updateThreadTable can add this sample's thread shares into it.
                info.cpuPercent = 0;
                info.cpuTime = sumBlockSizes(info.ProcessId);
            }
        }
        finally
        {
            if (snapshot != IntPtr.Zero)
            {
                NativeMethods.CloseToolhelp32Snapshot(snapshot);
            }
        }
    }

    /// <summary>
    /// スレッドの一覧を更新し、使用率を計算します。
    /// </summary>
    private void updateThreadTable(int subTickCount)
    {
        ThreadEntry tempThreadInfo;
        IntPtr snapshot = IntPtr.Zero;
        try
        {
            snapshot = NativeMethods.CreateToolhelp32Snapshot(4, 0);

            foreach (ThreadEntry info in threadInfo.Values)
            {
                info.seen = false;
            }

            NativeMethods.ThreadEntryData entry = new NativeMethods.ThreadEntryData();
            entry.dwSize = (uint)Marshal.SizeOf(typeof(NativeMethods.ThreadEntryData));

            uint returnValue = NativeMethods.Thread32First(snapshot, ref entry);
            while (returnValue == 1)
            {
                if (threadInfo.ContainsKey(entry.th32ThreadID))
                {
                    tempThreadInfo = (ThreadEntry)threadInfo[entry.th32ThreadID];
                    tempThreadInfo.seen = true;
                }
                else
                {
                    tempThreadInfo = new ThreadEntry();
                    tempThreadInfo.seen = true;
                    tempThreadInfo.initialized = false;
                    tempThreadInfo.ThreadId = entry.th32ThreadID;
                    threadInfo[entry.th32ThreadID] = tempThreadInfo;
                    // The owner link is set only when a thread is first seen, and only if its
                    // process is already in processInfo. An unlinked thread never adds to any
                    // process share.
                    if (processInfo.ContainsKey(entry.th32OwnerProcessID))
                    {
                        tempThreadInfo.process = (ProcessEntry)processInfo[entry.th32OwnerProcessID];
                    }
                }
                returnValue = NativeMethods.Thread32Next(snapshot, ref entry);
            }

            // Same clone-then-remove sweep as in the process table.
            Hashtable list = (Hashtable)threadInfo.Clone();
            foreach (uint key in list.Keys)
            {
                tempThreadInfo = (ThreadEntry)list[key];
                if (!tempThreadInfo.seen)
                {
                    threadInfo.Remove(key);
                }
            }

            long creationTime, exitTime, userTime, kernelTime;
            foreach (ThreadEntry info in threadInfo.Values)
            {
                NativeMethods.GetThreadTimes(info.ThreadId, out creationTime, out exitTime, out userTime, out kernelTime);
                // A newly seen thread has no baseline yet, so its first pass only stores its times
                // and contributes nothing.
                if (!info.initialized)
                {
                    info.initialized = true;
                }
                else
                {
                    //100ナノ秒単位の差分をミリ秒に変換し、経過時間で割る
                    long deltaTime = userTime + kernelTime - info.lastKernelTime - info.lastUserTime;
                    // For example, 500000 units of new kernel plus user time is 50 ms, and over a
                    // subTickCount of 200 ms that gives 0.25.
                    double deltaMilliseconds = deltaTime / 10000d;
                    info.cpuPercent = deltaMilliseconds / subTickCount;
                    if (info.process != null)
                    {
                        info.process.cpuPercent += info.cpuPercent;
                    }
                }
                // Stored on every pass so that the next delta covers only the time since this
                // sample.
                info.lastKernelTime = kernelTime;
                info.lastUserTime = userTime;
            }
        }
        finally
        {
            if (snapshot != IntPtr.Zero)
            {
                NativeMethods.CloseToolhelp32Snapshot(snapshot);
            }
        }
    }

    /// <summary>
    /// 指定したプロセスのブロックサイズの合計を取得します。
    /// </summary>
    /// <param name="processId">プロセスID</param>
    private uint sumBlockSizes(uint processId)
    {
        uint total = 0;
        IntPtr snapshot = NativeMethods.CreateToolhelp32Snapshot(1, processId);
        // If the snapshot call returns -1, the walk is skipped and 0 is returned.
        if (snapshot != new IntPtr(-1))
        {
            NativeMethods.ThreadSnapshotInfo listInfo = new NativeMethods.ThreadSnapshotInfo();
            listInfo.dwSize = (uint)Marshal.SizeOf(typeof(NativeMethods.ThreadSnapshotInfo));
            // Walks every heap list of the process and every block within each heap, adding each
            // dwBlockSize to the total.
            if (NativeMethods.Heap32ListFirst(snapshot, ref listInfo) > 0)
            {
                do
                {
                    NativeMethods.ThreadTimesData block = new NativeMethods.ThreadTimesData();
                    block.dwSize = (uint)Marshal.SizeOf(typeof(NativeMethods.ThreadTimesData));
                    if (NativeMethods.Heap32First(snapshot, ref block, listInfo.th32ProcessID, listInfo.th32HeapID))
                    {
                        do
                        {
                            total += block.dwBlockSize;
                        }
                        while (NativeMethods.Heap32Next(snapshot, ref block));
                    }
                }
                while (NativeMethods.Heap32ListNext(snapshot, ref listInfo) > 0);
            }
            NativeMethods.CloseToolhelp32Snapshot(snapshot);
        }
        return total;
    }

    /// <summary>
    /// Per-thread state kept between samples: the previous kernel and user times, the latest share,
    /// and the owning process entry if one was linked.
    /// </summary>
    private sealed class ThreadEntry
    {
        public uint ThreadId;
        public bool seen;
        public long lastKernelTime;
        public long lastUserTime;
        public double cpuPercent;
        public bool initialized;
        public ProcessEntry process;
    }

    /// <summary>
    /// Per-process state. cpuPercent is rebuilt on each sample from the shares of its threads.
    /// </summary>
    private sealed class ProcessEntry
    {
        public uint ProcessId;
        public string ProcessName;
        public bool isNew;
        public bool seen;
        public double cpuPercent;
        public uint cpuTime;
    }
}
