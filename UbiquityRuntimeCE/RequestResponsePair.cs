[Marker]
internal struct RequestResponsePair {
    [FieldOrder(0)]
    public RequestMessage Request;
    [FieldOrder(1)]
    public ElementRef Response;
}
