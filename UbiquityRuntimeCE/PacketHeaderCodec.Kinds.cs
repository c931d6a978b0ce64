internal static partial class PacketHeaderCodec
{
    internal enum PacketKind : int
    {
        PlainHello = 1,
        PlainHelloReply = 2,
        SecureHello = 3,
        SecureHelloReply = 4,
        SecureHelloWithAddress = 5,
        SecureHelloReplyWithAddress = 6,
        ProbeRequest = 7,
        ProbeReply = 8,
    }

    internal sealed partial class PacketHeader
    {
        internal PacketHeader()
        {
        }
    }
}

internal partial class BufferedChannel
{
    // Hands received data to the worker thread, which raises DataReceived in order, and receives on as the
    // base class does.
    private void QueueReceived(byte[] data)
    {
        lock (receivedItems)
        {
            receivedItems.Enqueue(data);
        }
        if (worker != null)
        {
            worker.signalEvent.Set();
        }
        if ((GetOptions() & SocketOptions.ContinuousReceive) == SocketOptions.ContinuousReceive)
        {
            BeginReceive();
        }
    }
}
