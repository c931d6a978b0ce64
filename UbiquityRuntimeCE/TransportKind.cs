internal enum TransportKind : int {
    TCP = 0,
    UDP = 1,
    SSL = 2,
    RUDP = 3,
}
