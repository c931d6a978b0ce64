/// <summary>
/// Embeds a copy of an Options value together with an integer version.
/// </summary>
[Marker]
internal struct SettingsEnvelope
    {
    [FieldOrder(0)]
    public Options Settings;
    [FieldOrder(1)]
    public int Version;
    }
