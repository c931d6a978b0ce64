[Marker]
internal struct RequestResponseHolder {
    [FieldOrder(0)]
    public ElementRef Request;
    [FieldOrder(1)]
    public ResponseMessage Response;
}
