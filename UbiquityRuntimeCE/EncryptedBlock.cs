[Marker]
internal struct EncryptedBlock {
    [FieldOrder(0)]
    public int Version;
    [FieldOrder(1)]
    public byte[] Iv;
    [FieldOrder(2)]
    public byte[] Salt;
    [FieldOrder(3)]
    public byte[] Mac;
    [FieldOrder(4)]
    public int Iterations;
    [FieldOrder(5)]
    public int KeyLength;
    [FieldOrder(6)]
    public string Label;
    [FieldOrder(7)]
    public string Reference;
}
