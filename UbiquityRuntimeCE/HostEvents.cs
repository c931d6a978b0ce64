using System;

// What SupportClient tells its host (the main form) through its Dispatcher.
internal enum HostEvent : int
{
    SettingsReloaded = 0,
    SessionStateChanged = 1,
    SessionCode = 2,
    ConnectionStatusChanged = 3,
    ServerError = 4,
    ConnectionStateChanged = 5,
    SessionsChanged = 6,
    EditDeviceReply = 7,
    AccountModeChanged = 8,
    UserInfoReceived = 9,
    AnonymousMigrationSuccess = 10,
    ConnectionLogsExportReply = 11,
    DeviceOpenRequestAssistanceReply = 12,
    DeviceCloseRequestedAssistanceReply = 13,
    RequestAssistanceNotifyToDevice = 14,
    DeviceCanRequestAssistanceNotify = 15,
    DeviceRequireInfoForAssistanceRequestNotify = 16,
    RegisterDeviceReply = 17,
    NotifyErrorMessage = 18,
    DeviceRegistrationErrorReply = 19,
    SecureChannelCheckError = 20,
}

internal delegate void TypedHandler(HostEvent kind, object argument);

internal sealed class StateChangedEventArgs : EventArgs
{
    public bool IsRegistered;
}

internal delegate void StateChangedHandler(object sender, StateChangedEventArgs e);

internal sealed class DataEventArgs : EventArgs
{
    public string Message;
}

internal delegate void DataHandler(object sender, DataEventArgs e);
