using System.Collections.Generic;

[Marker]
internal struct ConfigBundle {
    [FieldOrder(0)]
    public BundleConfig Config;
    [FieldOrder(1)]
    public List<SettingRecord> Entries;
}
