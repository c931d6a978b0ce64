[Marker]
internal struct TimedMessage {
    [FieldOrder(0)]
    public int Timeout;
    [FieldOrder(1)]
    public string Message;
}
