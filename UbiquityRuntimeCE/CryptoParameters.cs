[Marker]
internal struct CryptoParameters {
    [FieldOrder(0)]
    public byte[] Salt;
    [FieldOrder(1)]
    public string Alias;
    [FieldOrder(2)]
    public int Iterations;
    [FieldOrder(3)]
    public byte[] Hash;
    [FieldOrder(4)]
    public int KeySize;
    [FieldOrder(5)]
    public byte[] Nonce;
    [FieldOrder(6)]
    public byte[] Tag;
    [FieldOrder(7)]
    public int Flags;
    [FieldOrder(8)]
    public int Version;
    [FieldOrder(9)]
    public string Description;
    [FieldOrder(10)]
    public string Reference;
}
