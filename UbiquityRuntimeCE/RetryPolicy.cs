[Marker]
internal struct RetryPolicy {
    [FieldOrder(0)]
    public int Retries;
}
