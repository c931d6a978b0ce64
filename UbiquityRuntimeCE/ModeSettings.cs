/// <summary>
/// 接続モードの設定を読み込みます。
/// </summary>
internal sealed class ModeSettings
{
    public static ConnectionManager.ConnectionMode ReadAddressMode()
    {
        // A missing setting reads as 0. The value 1 maps to Primary, 2 maps to Secondary, and 0 or
        // any other value falls through to None.
        int value = SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190929229), 0);
        switch (value)
        {
            case 1:
                return ConnectionManager.ConnectionMode.Primary;
            case 2:
                return ConnectionManager.ConnectionMode.Secondary;
        }
        return ConnectionManager.ConnectionMode.None;
    }

    public static ConnectionManager.ConnectionMode ReadDefaultMode()
    {
        // Uses the same mapping as ReadAddressMode but reads a different setting key. The explicit
        // 0 case gives the same None as the fallback for unknown values.
        int value = SettingsStore.GetInstance().GetIntSetting(StringResources.GetResourceString(-1190929257), 0);
        switch (value)
        {
            case 0:
                return ConnectionManager.ConnectionMode.None;
            case 1:
                return ConnectionManager.ConnectionMode.Primary;
            case 2:
                return ConnectionManager.ConnectionMode.Secondary;
        }
        return ConnectionManager.ConnectionMode.None;
    }
}
