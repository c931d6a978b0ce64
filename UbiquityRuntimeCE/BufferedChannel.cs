/*
 * Buffers outgoing and incoming data around the base socket connection. SendBytes can encrypt and
 * length-frame each payload. It then either sends the data at once or, while a send is in
 * progress, copies it into pendingSends. OnWriteCompleted drains that queue one buffer per
 * completed write and raises the WriteCompleted event only once the queue is empty. Received
 * slices are copied into receivedItems and handled on a background worker thread, started by
 * BeginReceive, that passes each item to ProcessItem.
 */
#region
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
#endregion
internal partial class BufferedChannel : SocketConnection
{
    /// <summary>
    /// Set after the first threshold warning, so the warning is logged once until Disconnect resets
    /// it.
    /// </summary>
    private bool thresholdWarned;
    private bool disposed;
    /// <summary>
    /// Total size of the buffers waiting in pendingSends, compared against the 500000-byte discard
    /// threshold.
    /// </summary>
    private int pendingBytes;
    private Queue<byte[]> pendingSends;
    private Queue<object> receivedItems;
    private WorkerState worker;
    private EventHandler writeCompleted;
    public BufferedChannel(string name, TransportKind kind, SocketOptions options)
        : base(name, kind, options)
    {
        pendingSends = new Queue<byte[]>();
        receivedItems = new Queue<object>();
    }
    public BufferedChannel(string name, Socket socket, bool isIncoming, TransportKind kind, SocketOptions options)
        : base(name, socket, isIncoming, kind, options)
    {
        pendingSends = new Queue<byte[]>();
        receivedItems = new Queue<object>();
    }
    public BufferedChannel(string name, SocketConnection connection, bool isIncoming, TransportKind kind, SocketOptions options)
        : base(name, connection, isIncoming, kind, options)
    {
        pendingSends = new Queue<byte[]>();
        receivedItems = new Queue<object>();
    }
    /// <summary>
    /// Synchronized locks on this instance, so concurrent handler changes do not lose updates.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void AddWriteCompleted(EventHandler handler)
    {
        writeCompleted += handler;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    public override void RemoveWriteCompleted(EventHandler handler)
    {
        writeCompleted -= handler;
    }
    /// <summary>
    /// The default handling expects each queued item to be a byte[] and forwards it whole to
    /// RaiseDataReceived.
    /// </summary>
    protected virtual void ProcessItem(object item)
    {
        byte[] data;
        data = (byte[])item;
        RaiseDataReceived(data, 0, data.Length);
    }
    protected override void OnWriteCompleted()
    {
        byte[] buffer;
        Queue<byte[]> queue;
        // SendBytes changes pendingBytes and the queue under the same lock, so the two stay
        // consistent here.
        queue = pendingSends;
        Monitor.Enter(queue);
        try
        {
            if (pendingSends.Count > 0)
            {
                buffer = pendingSends.Dequeue();
                pendingBytes -= buffer.Length;
                base.SendBytes(buffer, 0, buffer.Length);
                // Returning here skips the event: writeCompleted is raised only when a completion
                // finds nothing left to send.
                return;
            }
        }
        finally
        {
            Monitor.Exit(queue);
        }
        if (writeCompleted != null)
        {
            writeCompleted(this, EventArgs.Empty);
        }
    }
    public override bool SendBytes(byte[] buffer, int offset, int count)
    {
        byte[] data;
        int dataOffset, dataCount;
        byte[] encrypted, framed, lengthPrefix;
        object sendLock;
        byte[] copy;
        Queue<byte[]> queue;
        if (!IsActive())
        {
            return false;
        }
        if (IsEncrypted)
        {
            encrypted = Cipher.Encrypt(buffer, offset, count);
            // The frame is a 2-byte length in machine byte order followed by the ciphertext, so
            // 300 encrypted bytes give a 302-byte frame.
            framed = new byte[encrypted.Length + 2];
            lengthPrefix = BitConverter.GetBytes((ushort)encrypted.Length);
            Buffer.BlockCopy(lengthPrefix, 0, framed, 0, 2);
            Buffer.BlockCopy(encrypted, 0, framed, 2, encrypted.Length);
            data = framed;
            dataOffset = 0;
            dataCount = framed.Length;
        }
        else
        {
            data = buffer;
            dataOffset = offset;
            dataCount = count;
        }
        // SendLock is taken before the queue lock, so the IsSending check and the choice between
        // queuing and sending happen as one step.
        sendLock = SendLock;
        Monitor.Enter(sendLock);
        try
        {
            if (IsSending())
            {
                queue = pendingSends;
                Monitor.Enter(queue);
                try
                {
                    // Only with the discard option set: once more than 500000 bytes are queued,
                    // new data is dropped and false is returned.
                    if ((GetOptions() & SocketOptions.DiscardPackectsOnThresholdReached) == SocketOptions.DiscardPackectsOnThresholdReached && (pendingBytes > 500000))
                    {
                        if (!thresholdWarned)
                        {
                            Logger.LogWarning(StringResources.GetResourceString(-1190932040));
                            thresholdWarned = true;
                        }

                        return false;
                    }
                    // Copied because the caller may reuse its buffer before the queued data is
                    // sent.
                    copy = new byte[dataCount];
                    Buffer.BlockCopy(data, dataOffset, copy, 0, dataCount);
                    pendingBytes += copy.Length;
                    pendingSends.Enqueue(copy);

                }
                finally
                {
                    Monitor.Exit(queue);
                }
            }
            else
            {
                base.SendBytes(data, dataOffset, dataCount);
            }
        }
        finally
        {
            Monitor.Exit(sendLock);
        }
        // True also when the data was only queued.
        return true;
    }
    protected override void OnReceiveData(byte[] buffer, int offset, int count, IPEndPoint remoteEndPoint)
    {
        byte[] data;
        // The copy keeps the queued item from sharing the caller's receive buffer.
        data = new byte[count];
        Buffer.BlockCopy(buffer, offset, data, 0, count);
        QueueReceived(data);
    }
    public override bool BeginReceive()
    {
        // The worker is started on the first receive and reused while the field is set.
        if (worker == null) StartWorker();
        return base.BeginReceive();
    }
    private void StartWorker()
    {
        worker = new WorkerState();
        worker.thread = new Thread(() =>
        {
            WorkerState current;
            if (worker == null) return;
            current = worker;
            while (current == worker)
            {
                current.signalEvent.WaitOne();
                // Any of these ends the loop; current != worker means a newer worker has replaced
                // this one.
                if (disposed || current.StopRequested || current != worker || !IsActive()) break;
                Queue<object> items;
                Queue<object> queueLock = receivedItems;
                lock (queueLock)
                {
                    // Swapping in a fresh queue lets the items be processed outside the lock while
                    // new data keeps arriving.
                    items = receivedItems;
                    receivedItems = new Queue<object>();
                }
                foreach (object item in items)
                {
                    this.ProcessItem(item);
                    if (current != worker)
                        break;
                }
            }
            // Clears the field only if it still refers to this worker, so a newer worker is left
            // in place.
            if (worker == current) worker = null;
        });
        worker.thread.IsBackground = true;
        worker.thread.Start();
    }
    private void StopWorker()
    {
        // Only signals the thread; worker stays set until the thread exits, so a BeginReceive
        // called before then starts no second worker.
        if (worker != null && !worker.StopRequested)
        {
            worker.StopRequested = true;
            worker.signalEvent.Set();
        }
    }
    public override void Disconnect()
    {
        // Exceptions from any step, including base.Disconnect, are swallowed.
        try
        {
            this.StopWorker();
            pendingSends.Clear();
            pendingBytes = 0;
            receivedItems.Clear();
            thresholdWarned = false;
            base.Disconnect();
        }
        catch
        {
        }
    }
    protected override void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // Disconnect runs only on explicit disposal; disposed is set in both cases, so a
            // waiting worker exits on its next wake.
            if (disposing) Disconnect();
            disposed = true;
        }
        base.Dispose(disposing);
    }
    sealed class WorkerState
    {
        public bool StopRequested;
        public Thread thread;
        public AutoResetEvent signalEvent = new AutoResetEvent(false);
    }
}
