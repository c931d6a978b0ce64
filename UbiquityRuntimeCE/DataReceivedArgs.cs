using System;

internal sealed class DataReceivedArgs : EventArgs {
    public byte[] Payload;
    public int Sequence;
    public int Length;
}
