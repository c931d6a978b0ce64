/// <summary>
/// Callback that takes one PacketHeader nested in PacketHeaderCodec and returns nothing.
/// </summary>
internal delegate void ResultCallback(PacketHeaderCodec.PacketHeader sub);
