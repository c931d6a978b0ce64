using System.Collections.Generic;

[Marker]
internal struct ConfigRuleSet {
    [FieldOrder(0)]
    public ValueHolder Config;
    [FieldOrder(1)]
    public int Count;
    [FieldOrder(2)]
    public List<SessionInfo> Rules;
    [FieldOrder(3)]
    public List<FieldEntry> Filters;
}
