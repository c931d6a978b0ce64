[Marker]
internal struct ChannelOptions {
    [FieldOrder(0)]
    public uint Flags;
    [FieldOrder(1)]
    public uint Capacity;
    [FieldOrder(2)]
    public uint Offset;
    [FieldOrder(3)]
    public byte[] Data;
    [FieldOrder(4)]
    public string Name;
    [FieldOrder(5)]
    public string Path;
    [FieldOrder(6)]
    public int Timeout;
    [FieldOrder(7)]
    public int Retries;
    [FieldOrder(8)]
    public int MaxRetries;
    [FieldOrder(9)]
    public int Interval;
    [FieldOrder(10)]
    public int Window;
    [FieldOrder(11)]
    public int BufferSize;
    [FieldOrder(12)]
    public int Port;
    [FieldOrder(13)]
    public int Mtu;
    [FieldOrder(14)]
    public int Threshold;
    [FieldOrder(15)]
    public int Priority;
    [FieldOrder(16)]
    public int Level;
    [FieldOrder(17)]
    public int Mode;
    [FieldOrder(18)]
    public int Flags2;
    [FieldOrder(19)]
    public byte[] KeyBytes;
    [FieldOrder(20)]
    public byte[] SaltBytes;
    [FieldOrder(21)]
    public byte[] NonceBytes;
    [FieldOrder(22)]
    public byte[] TagBytes;
    [FieldOrder(23)]
    public string Host;
    [FieldOrder(24)]
    public string Domain;
    [FieldOrder(25)]
    public string UserName;
    [FieldOrder(26)]
    public string Password;
}
