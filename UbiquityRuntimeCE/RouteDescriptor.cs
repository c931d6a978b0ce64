using System;
using System.Collections.Generic;

[Marker]
internal struct RouteDescriptor {
    [FieldOrder(0)]
    public RemoteCommandKind Source;
    [FieldOrder(1)]
    public DateTimeOffset Target;
    [FieldOrder(2)]
    public int Flags;
    [FieldOrder(3)]
    public List<string> Tags;
}
