using System.Collections.Generic;

[Marker]
internal struct EntryList {
    [FieldOrder(0)]
    public List<TagTriple> Entries;
}
