[Marker]
internal struct ReplyEnvelope {
    [FieldOrder(0)]
    public int Sequence;
    [FieldOrder(1)]
    public ServerAddress Reply;
}
