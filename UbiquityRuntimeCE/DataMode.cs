/// <summary>
/// Three modes with implicit values 0, 1 and 2, so the default is DataOnly.
/// </summary>
internal enum DataMode
    {
    DataOnly,
    DataPortConfigCtrlSignals,
    DataPortConfig,
    }
