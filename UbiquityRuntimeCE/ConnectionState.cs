internal enum ConnectionState : int {
    Undefined = 0,
    ConnectedAndValidated = 1,
    Connected = 2,
    Connecting = 3,
    Disconnected = 4,
    Failed = 5,
    NoAuth = 6,
}
