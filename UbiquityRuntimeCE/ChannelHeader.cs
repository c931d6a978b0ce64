using System.Collections.Generic;

[Marker]
internal struct ChannelHeader {
    [FieldOrder(0)]
    public ReplyEnvelope Header;
    [FieldOrder(1)]
    public int Count;
    [FieldOrder(2)]
    public List<ChannelItem> Items;
    [FieldOrder(3)]
    public RuleAction Owner;
}
