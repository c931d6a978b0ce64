/// <summary>
/// Pairs a bc service with an age endpoint.
/// </summary>
[Marker]
internal struct ServiceBinding
    {
    [FieldOrder(0)]
    public bc Service;
    [FieldOrder(1)]
    public age Endpoint;
    }
