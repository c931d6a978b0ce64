/// <summary>
/// Wraps a single ns value in a marked struct.
/// </summary>
[Marker]
internal struct ServiceHandle
    {
    [FieldOrder(0)]
    public ns Service;
    }
