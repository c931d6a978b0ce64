using System.Collections.Generic;

[Marker]
internal struct ChunkEnvelope {
    [FieldOrder(0)]
    public ContainerHeader Header;
    [FieldOrder(1)]
    public List<ChunkItem> Items;
}
