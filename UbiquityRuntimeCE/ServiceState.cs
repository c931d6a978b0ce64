public enum ServiceState : int {
    Stopped = 1,
    StartPending = 2,
    Running = 3,
}
